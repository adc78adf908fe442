/*
 * Drives a flag material. It writes an emblem sprite's texture and its atlas rect into the
 * "TribeEmblem" and "TextureAtlasData" properties. It also raises serialized unfold and reset
 * events, guarded by one running flag so each fires only on a change of state. OnDestroy puts the
 * material back to no texture and a full-texture rect.
 */
using UnityEngine;
using UnityEngine.Events;

public class PCUIFlagMaterialController : MonoBehaviour
{
    [SerializeField] private Material FlagMaterial;
    [SerializeField] private Sprite ModFlagImage;
    [SerializeField] private UnityEvent EventFlagAnimationReset;
    [SerializeField] private UnityEvent EventStartUnfoldAnimation;

    private bool IsFlagAnimationRunning;

    /// <summary>
    /// A null sprite changes nothing, so the previous emblem stays. The vector holds the sprite's
    /// width scale, height scale, x offset and y offset within its texture. For example, a 128x64
    /// sprite at (256, 0) in a 1024x1024 atlas gives (0.125, 0.0625, 0.25, 0).
    /// </summary>
    private void SetFlagMaterialProperties(Sprite imageToShowOnFlag)
    {
        if (!imageToShowOnFlag) return;
        FlagMaterial.SetTexture("TribeEmblem", imageToShowOnFlag.texture);
        Vector4 uvRect = new Vector4(
            imageToShowOnFlag.textureRect.width / imageToShowOnFlag.texture.width,
            imageToShowOnFlag.textureRect.height / imageToShowOnFlag.texture.height,
            imageToShowOnFlag.textureRect.position.x / imageToShowOnFlag.texture.width,
            imageToShowOnFlag.textureRect.position.y / imageToShowOnFlag.texture.height);

        FlagMaterial.SetVector("TextureAtlasData", uvRect);
    }
    
    public void SetModFlagImage()
    {
        SetFlagMaterialProperties(ModFlagImage);
    }

    public void SetFlagImage(Sprite imageToShowOnFlag)
    {
        SetFlagMaterialProperties(imageToShowOnFlag);
    }

    public void StartAnimationFromUnfolding()
    {
        // The unfold event fires only once until ResetAndDisableFlagAnimation runs.
        if (IsFlagAnimationRunning) return;

        EventStartUnfoldAnimation?.Invoke();
        IsFlagAnimationRunning = true;
    }
    
    public void ResetAndDisableFlagAnimation()
    {
        if (!IsFlagAnimationRunning) return; 
        EventFlagAnimationReset?.Invoke();
        IsFlagAnimationRunning = false;
    }
    
    /// <summary>
    /// Values set with SetTexture and SetVector stay on the Material object after this component is
    /// gone, which is why they are reset here.
    /// </summary>
    private void OnDestroy()
    {
        FlagMaterial.SetTexture("TribeEmblem", null);
        FlagMaterial.SetVector("TextureAtlasData", new Vector4(1,1,0,0));
    }
}
