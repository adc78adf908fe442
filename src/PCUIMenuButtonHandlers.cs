/*
 * Exposes menu button actions that forward to the game manager, the save slot manager or a
 * serialized settings-window event.
 */
using PC;
using PC.SaveLoad;
using UnityEngine;
using Zenject;

public class PCUIMenuButtonHandlers : MonoBehaviour
{
    [Inject] private IGameManager GameManager;
    [Inject] private PCSaveSlotsManager SaveSlotsManager;
    [Inject(Id = "CoreEventAudioSnapshotChanged")] PCCoreEventStringParameter CoreEventAudioSnapshotChanged;
    
    [SerializeField] private PCUIEventSettingsWindowType EventOpenSettings;
    
    /// <summary>
    /// Clears the settings event's listeners when this object is destroyed.
    /// </summary>
    public void OnDestroy()
    {
        EventOpenSettings.ClearEvent();
    }

    public void QuickSaveButtonHandler()
    {
        // When the game manager reports that saving is not allowed, the quick save is skipped
        // without notice.
        if(GameManager.CanSave() == false) return;
        SaveSlotsManager.SaveQuickSave();
    }
    
    public void LoadSaveByFileName(string saveFileName)
    {
        GameManager.Load(saveFileName);
    }
    
    public void QuickLoadButtonHandler()
    {
        // Quick load goes through the same path as a named load, using the game manager's
        // quick-save ID as the file name.
        LoadSaveByFileName(GameManager.GetQuickSaveID);
    }

    public void SettingsButtonHandler()
    {
        // Settings always open on the audio settings page.
        EventOpenSettings?.Invoke(ESettingsWindowType.AudioSettings);
    }

    public void MainMenuButtonHandler()
    {
        GameManager.LoadMainMenu();
    }
    
    public void ExitGameButtonHandler()
    {
        GameManager.ExitGame();
    }
}
