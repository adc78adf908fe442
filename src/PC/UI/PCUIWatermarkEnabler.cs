/*
 * Activates the assigned watermark object in Awake, so the watermark appears whenever this
 * component's object loads active.
 */
using Rewired;
using UnityEngine;

namespace PC.UI
{
    public class PCUIWatermarkEnabler : MonoBehaviour
    {
        #region Fields
        
        [SerializeField] private bool ShowInEditor = false;
        [SerializeField] private GameObject WatermarkObject;
        
        #endregion
        
        #region Initialization

        private void Awake()
        {
            WatermarkObject.SetActive(true);
        }
        #endregion
    }
}
