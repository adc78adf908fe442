using System.Collections.Generic;
using PC.SaveLoad;
using UnityEngine;
using Zenject;

namespace PC.UI
{
    /// <summary>
    /// The save slots of a load window: one button a save, newest first, named and labelled by the
    /// save's id; a click loads that save.
    /// </summary>
    public class PCUISaveSlotsView : MonoBehaviour
    {
        [Inject] private IGameManager GameManager;
        [Inject] private PCSaveSlotsManager SaveSlotsManager;
        [Inject] private VM.GenericMonoFactory Factory;

        [SerializeField] private PCUIBasicButton SlotButtonPrefab;
        [SerializeField] private RectTransform SlotsContainer;

        private readonly List<PCUIBasicButton> SlotButtons = new List<PCUIBasicButton>();

        /// <summary>
        /// The slots are listed again each time the window opens, so a save made since shows.
        /// </summary>
        private void OnEnable()
        {
            var saveIds = SaveSlotsManager.GetSaveSlots();
            while (SlotButtons.Count < saveIds.Count)
            {
                var slotButton = Factory.Create(SlotButtonPrefab, SlotsContainer);
                slotButton.Initialize();
                SlotButtons.Add(slotButton);
            }
            for (int i = 0; i < SlotButtons.Count; i++)
            {
                SlotButtons[i].gameObject.SetActive(i < saveIds.Count);
                if (i < saveIds.Count)
                {
                    string saveId = saveIds[i];
                    SlotButtons[i].name = saveId;
                    SlotButtons[i].SetText(saveId);
                    SlotButtons[i].SimpleClickAction = () => GameManager.Load(saveId);
                }
            }
        }
    }
}
