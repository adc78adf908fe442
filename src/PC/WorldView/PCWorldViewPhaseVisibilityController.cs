using System.Collections.Generic;
using UnityEngine;

namespace PC.WorldView
{
    /// <summary>
    /// Objects of a building shown only in some phases of the day (lights at night, workers'
    /// props at work), and during an emergency shift.
    /// </summary>
    public class PCWorldViewPhaseVisibilityController : MonoBehaviour
    {
        public List<string> VisibleInPhases = new List<string>();
        public List<GameObject> Objects = new List<GameObject>();

        public bool IsVisible { get; private set; }
        public bool EmergencyShift { get; private set; }
        public string Phase { get; private set; }

        public void RefreshVisibility(string phase)
        {
            Phase = phase;
            Apply();
        }

        public void SetEmergencyShiftVisibility(bool emergencyShift)
        {
            EmergencyShift = emergencyShift;
            Apply();
        }

        private void Apply()
        {
            IsVisible = EmergencyShift || VisibleInPhases.Contains(Phase);
            foreach (var item in Objects)
            {
                if (item)
                {
                    item.SetActive(IsVisible);
                }
            }
        }
    }
}
