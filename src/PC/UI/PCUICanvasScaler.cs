/*
 * Scales the reference resolution of a list of CanvasScalers by a single multiplier. Awake records
 * each scaler's inspector reference resolution as its base, then applies the level saved in user
 * prefs. Every later change multiplies those stored bases rather than the current values, so
 * repeated changes never compound. If no index is saved, or the saved index is outside the
 * definition list, it falls back to a multiplier of 1, which restores the base resolutions.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;
using VM;

namespace PC.UI
{
    public class PCUICanvasScaler : MonoBehaviour
    {
        #region Properties

        [SerializeField] public PCUIScaleLevelDefinitionSet ScaleLevelDefinitionSet;
        [SerializeField] private List<CanvasScaler> CanvasScalers;
        [SerializeField, Range(0, 2)] private float CustomReferenceResolutionScale = 1;

        /// <summary>
        /// Base reference resolution per scaler, captured once in Awake; it is the fixed source for
        /// every rescale, and only scalers recorded here are ever rescaled.
        /// </summary>
        private Dictionary<CanvasScaler, Vector2> canvasScalerToBaseResolutionDictionary =
            new Dictionary<CanvasScaler, Vector2>();

        #endregion
        
        #region Monobehaviour
        
        private void Awake()
        {
            foreach (var canvasScaler in CanvasScalers)
            {
                // Bases must be recorded before LoadUiScaleFromUserPrefs runs, because the rescale
                // iterates this dictionary, not the serialized list.
                canvasScalerToBaseResolutionDictionary[canvasScaler] = canvasScaler.referenceResolution;
            }
            LoadUiScaleFromUserPrefs();
        }
        private void LoadUiScaleFromUserPrefs()
        {
            if (VM.VMUserPrefsManager.HasKey(PCUserPrefsKeys.GameplayUserInterfaceScaleKeyIndex))
            {
                var uiIndex = VM.VMUserPrefsManager.GetValue(PCUserPrefsKeys.GameplayUserInterfaceScaleKeyIndex);
                // The stored value is used as a list index; e.g. with three definitions, index 2
                // applies the third and index 3 falls through to the default of 1.
                if (ScaleLevelDefinitionSet.CanvasScalerDefinitions.Count > uiIndex)
                {
                    ChangeCanvasScale(ScaleLevelDefinitionSet.CanvasScalerDefinitions[uiIndex]);
                    return;
                }
            }
            var uiScaleDefinition = new UiScaleDefinition() { ScaleModifier = 1 };
            ChangeCanvasScale(uiScaleDefinition);
        }
        #endregion
        
        #region Functions
        
        public void ChangeCanvasScale(UiScaleDefinition scaleDefinition)
        {
            SetReferenceResolutionScaleForProvidedCanvases(scaleDefinition.ScaleModifier);
        }

        private void SetReferenceResolutionScaleForProvidedCanvases(float scale)
        {
            foreach (var canvase in canvasScalerToBaseResolutionDictionary)
            {
                // Example: a base of 1920x1080 with scale 0.8 gives 1536x864; scale 1 gives back
                // the base exactly.
                canvase.Key.referenceResolution = canvase.Value * scale;
            }
        }

        private void SetCustomReferenceResolutionScaleForProvidedCanvases()
        {
            SetReferenceResolutionScaleForProvidedCanvases(CustomReferenceResolutionScale);
        }
        #endregion
    }
}
