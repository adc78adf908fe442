/*
 * Resizes a shared RenderTexture to match the screen height for this scene, and restores its
 * earlier width when the component is destroyed. It also keeps at most one smoke effect from its
 * list active. Selecting an effect deactivates all of them, then activates the chosen one,
 * restarting it if it was off or unpausing it if it was already on.
 */
namespace PC.UI
{
    using System;
    using System.Collections.Generic;
    using UnityEngine;

    public class PCUISmokeEffectSetter : MonoBehaviour
    {
        /// <summary>
        /// reference to the render texture that should be changed.
        /// </summary>
        [SerializeField]
        private RenderTexture TargetRenderTexture;

        /// <summary>
        /// List of all the effects in this scene.
        /// </summary>
        [SerializeField]
        private List<VM.Effects.VMImageSmokeEffect> SmokeEffectList = new List<VM.Effects.VMImageSmokeEffect>();

        /// <summary>
        /// Height of the new screen to scale for.
        /// </summary>
        [SerializeField]
        private int RenderTextureResolution = 2048;

        /// <summary>
        /// Stored default render texture resolution.
        /// </summary>
        private int DefaultRenderTextureResolution = 256;

        public void Start()
        {
            if (TargetRenderTexture)
            {
                if (TargetRenderTexture.IsCreated())
                {
                    // The texture is released before its size is changed, and the change takes
                    // effect when it is next created.
                    TargetRenderTexture.Release();
                }

                DefaultRenderTextureResolution = TargetRenderTexture.width;
                // Sized from the screen height scaled by 2160 over RenderTextureResolution. For
                // example, a height of 1080 with the default 2048 gives (int)(1080 × 1.0546875) =
                // 1139, used for both width and height.
                var tempNewHeight = (int)(Screen.height * (2160f / RenderTextureResolution));
                TargetRenderTexture.width = tempNewHeight;
                TargetRenderTexture.height = tempNewHeight;
            }
        }

        public void OnDestroy()
        {
            if (TargetRenderTexture)
            {
                if (TargetRenderTexture.IsCreated())
                {
                    TargetRenderTexture.Release();
                }

                // Only the recorded width is restored, and it is applied to both sides.
                TargetRenderTexture.width = DefaultRenderTextureResolution;
                TargetRenderTexture.height = DefaultRenderTextureResolution;
            }
        }

        public void ActivateAndRestartSmokeEffectById(int id)
        {
            // Read before every effect is switched off below; otherwise the chosen effect would
            // always look inactive and would always be restarted.
            var wasActive = SmokeEffectList.Count > id && SmokeEffectList[id].gameObject.activeSelf;
            SmokeEffectList.ForEach(e => e.gameObject.TrySetActive(false));
            // An id past the end of the list still leaves every effect deactivated.
            if (SmokeEffectList.Count <= id)
            {
                return;
            }

            SmokeEffectList[id].gameObject.SetActive(true);

            if (!wasActive)
            {
                SmokeEffectList[id].Restart();
            }
            else
            {
                SmokeEffectList[id].Unpause();
            }
        }
    }
}
