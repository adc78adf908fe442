/*
 * Sizes an orthographic camera that renders the law tree's branches into a texture so it matches
 * the tree canvas. Awake hides the editor-only camera and resolves the rect transforms. OnEnable
 * locks the main RTS camera while playing and reads the user's interface scale from saved
 * preferences; OnDisable releases the lock. Each LateUpdate makes the branches rect a square as
 * wide as the canvas and derives the camera's orthographic size from it.
 */
using PC.WorldView;
using VM;
using UnityEngine;
using UnityEngine.UI;

namespace PC.UI
{
    [ExecuteInEditMode]
    public class PCUILawTreeBranchesCameraController : MonoBehaviour
    {
        public Camera DefaultCameraForEditor;
        public Camera BranchesCamera;
        public Canvas TreeViewCanvas;
        public CanvasScaler TreeViewCanvasScaler;

        public RectTransform BranchesCameraRectTransform;

        private RectTransform TreeViewCanvasRectTransform;

        /// <summary>
        /// Stays 1 when no preference is saved or the saved index is at or beyond the definition
        /// count.
        /// </summary>
        private float UserSettingInterfaceScale = 1f;

        [SerializeField]
        public PCUIScaleLevelDefinitionSet ScaleLevelDefinitionSet;

        private void Awake()
        {
            DefaultCameraForEditor.gameObject.SetActive(false);

            if (BranchesCameraRectTransform == null)
            {
                // Falls back to this object's own transform when none is assigned.
                BranchesCameraRectTransform = transform as RectTransform;
            }

            if (BranchesCameraRectTransform == null)
            {
                Debug.LogError($"{nameof(RectTransform)} of object {BranchesCameraRectTransform} is null!");
            }

            if (TreeViewCanvas == null)
            {
                Debug.LogError($"{nameof(TreeViewCanvas)} is null!");
                return;
            }

            TreeViewCanvasRectTransform = TreeViewCanvas.transform as RectTransform;
            if (TreeViewCanvasRectTransform == null)
            {
                Debug.LogError("Could not get RectTransform from TreeViewCanvas!");
            }
        }

        private void OnEnable()
        {
            if (Application.isPlaying)
            {
                // Locks only in play mode, because ExecuteInEditMode also runs OnEnable in the
                // editor.
                RTS_Camera.LockMainCameraActivityByObject(gameObject);
            }

            if (VMUserPrefsManager.HasKey(PCUserPrefsKeys.GameplayUserInterfaceScaleKeyIndex))
            {
                int ScaleKeyIndex = VMUserPrefsManager.GetValue(PCUserPrefsKeys.GameplayUserInterfaceScaleKeyIndex);
                if (ScaleLevelDefinitionSet.CanvasScalerDefinitions.Count > ScaleKeyIndex)
                {
                    UserSettingInterfaceScale = ScaleLevelDefinitionSet.CanvasScalerDefinitions[ScaleKeyIndex].ScaleModifier;
                }
            }
        }

        private void OnDisable()
        {
            if (Application.isPlaying)
            {
                RTS_Camera.UnlockMainCameraActivityByObject(gameObject);
            }
        }

        public void LateUpdate()
        {
            if (!BranchesCamera || !BranchesCamera.targetTexture || !TreeViewCanvas)
                return;

            float scale = 1f;
            float cameraSizeInRect = TreeViewCanvasRectTransform.sizeDelta.x;
            int textureSize = BranchesCamera.targetTexture.width;            

            if (TreeViewCanvasScaler)
                scale = TreeViewCanvasScaler.referenceResolution.x / 1920;

            BranchesCameraRectTransform.sizeDelta = new Vector2(cameraSizeInRect, cameraSizeInRect);
            // Multiplies in the ratio of canvas width to twice the texture width; a 1000-wide
            // canvas and a 1024-wide texture give 1000 / 2048.
            scale *= cameraSizeInRect / (textureSize * 2f);

            // The texture width cancels, so the size equals canvas width / 4 times the scaler
            // factor, times localScale.y, divided by the user scale; for example 1000 / 4 * 1 * 1
            // / 1 = 250.
            BranchesCamera.orthographicSize = 0.5f * textureSize * scale * TreeViewCanvasRectTransform.localScale.y / UserSettingInterfaceScale;
        }
    }
}
