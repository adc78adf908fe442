using System;
using System.Collections.Generic;
using System.Linq;
using PC.Mods;
using PC.SaveLoad;
using UnityEngine;
using Zenject;

namespace PC.UI
{
    /// <summary>
    /// The save slots of a load window: one button a save, newest first, named and labelled by the
    /// save's id; a click loads that save, or lists the mods it needs that aren't found.
    /// </summary>
    public class PCUISaveSlotsView : MonoBehaviour
    {
        [Inject] private IGameManager GameManager;
        [Inject] private PCSaveSlotsManager SaveSlotsManager;
        [Inject] private VM.GenericMonoFactory Factory;

        [SerializeField] private PCUIBasicButton SlotButtonPrefab;
        [SerializeField] private RectTransform SlotsContainer;
        [SerializeField] private PCUIPopupController MissingModsPopup;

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
                    SlotButtons[i].SimpleClickAction = () => LoadUnlessModsMissing(saveId);
                }
            }
        }

        /// <summary>
        /// A mod missing has no workshop id to download it by.
        /// </summary>
        private void LoadUnlessModsMissing(string saveId)
        {
            var missingMods = PCGameSaveData.Read(saveId).Mods.Except(PCModsManager.Instance.ModNames)
                .ToDictionary(mod => mod, mod => Tuple.Create(mod, string.Empty));
            if (missingMods.Count == 0)
            {
                GameManager.Load(saveId);
                return;
            }
            MissingModsPopup.gameObject.SetActive(true);
            MissingModsPopup.SetPopupContentForMissingMods(missingMods);
        }
    }
}
