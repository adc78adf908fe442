/*
 * Shows a saving indicator between the game manager's before-save and after-save events, with
 * autosave or manual-save text. It subscribes in Start and unsubscribes in OnDestroy.
 */
using PC;
using PC.Extensions;
using PC.SaveLoad;
using TMPro;
using UnityEngine;
using Zenject;

public class PCUISaveIndicatorActivator : MonoBehaviour
{
    [Inject] public IGameManager GameManager;
    [Inject] private PCSaveSlotsManager SaveSlotsManager;
    
    [SerializeField] private GameObject SaveAnimationObject;
    [SerializeField] private GameObject BackgroundObject;
    [SerializeField] private TextMeshProUGUI SavingText;

    private void Start()
    {
        GameManager.EventBeforeGameSaved += Activate;
        GameManager.EventAfterGameSaveCompleted += Deactivate;
    }

    /// <summary>
    /// Only the two objects are hidden; SavingText keeps its last value.
    /// </summary>
    private void Deactivate()
    {
        SaveAnimationObject.SetActive(false);
        BackgroundObject.SetActive(false);
    }

    private void Activate()
    {
        // The autosave flag is read here and then set back to false below. It therefore labels
        // only the save it was set for, and the next save shows the manual text unless the flag is
        // set again.
        SavingText.text = SaveSlotsManager.LastSaveIsAutoSave ? LocalizationStaticKeys.PAUSEMENUVIEW_AutoSavingIndicator.GetTranslationFromId() : LocalizationStaticKeys.PAUSEMENUVIEW_SavingIndicator.GetTranslationFromId();
        SaveAnimationObject.SetActive(true);
        BackgroundObject.SetActive(true);
        
        SaveSlotsManager.LastSaveIsAutoSave = false;
    }
 
    private void OnDestroy()
    {
        GameManager.EventBeforeGameSaved -= Activate;
        GameManager.EventAfterGameSaveCompleted -= Deactivate;
    }
}
