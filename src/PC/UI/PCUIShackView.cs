/*
 * Shows a citizen holder's occupancy as slots in use over total slots, such as "3/5", and clears
 * subscribers by invoking the inherited EventClearCallbacks once and dropping it.
 */
using PC;
using TMPro;
using UnityEngine;
using VM.MVVM;

namespace PC.UI
{
    public class PCUIShackView : PCUIView
    {
        [SerializeField] private TextMeshProUGUI ValueText;

        public void Refresh(PCBuildingFunctionModuleCitizensHolder citizenHolder)
        {
            ValueText.text = string.Format(
                "{0}/{1}",
                citizenHolder.SlotsInUse.ToString(),
                citizenHolder.TotalSlots.ToString());
        }

        public void ClearCallbacks()
        {
            EventClearCallbacks?.Invoke();
            EventClearCallbacks = null;
        }
    }
}
