/*
 * Shows a popup that lists the mods a save needs and offers to open the Steam Workshop page for
 * one of them. SetPopupContentForMissingMods fills the text and enables the download button.
 * GoToModSteamPage opens the page through the Steam overlay or the system browser and then closes
 * the popup. Disabling the popup clears the stored list.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text;
using PC.Extensions;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class PCUIPopupController : MonoBehaviour
{
    [SerializeField] protected TextMeshProUGUI PopupContent;
    public Button DownloadModsButton;
    
    private Dictionary<string, System.Tuple<string, string>> MissingMods = new Dictionary<string, System.Tuple<string, string>>();

    public void SetPopupContentForMissingMods(Dictionary<string, System.Tuple<string, string>> neededModsDictionary)
    {

        // This is a copy, so later changes to the caller's dictionary do not change what this
        // popup shows or opens.
        MissingMods = new Dictionary<string, System.Tuple<string, string>>(neededModsDictionary);

        StringBuilder result = new StringBuilder();

        // Each entry becomes one line, "Key - Item1", and the lines fill the "ModsList"
        // placeholder.
        foreach (var missingMod in MissingMods)
        {
            result.Append(missingMod.Key);
            result.Append(" - ");
            result.Append(missingMod.Value.Item1);
            result.Append("\n");
        }
        
        var mapToReplace = new Dictionary<string, string>() 
            { {"ModsList", result.ToString()}};
 
        PopupContent.text = LocalizationStaticKeys.PAUSEMENUVIEW_Mods_IncompatibleSaveDescription.GetTranslationFromId(mapToReplace);
        DownloadModsButton.interactable = CanRedirectToSteamWorkshopPage();
    }
    
    /// <summary>
    /// True only when at least one entry has a non-empty Item2, which serves as the workshop ID in
    /// the page address.
    /// </summary>
    private bool CanRedirectToSteamWorkshopPage()
    {
        if (MissingMods.IsNullOrEmpty() == false)
        {
            return MissingMods.Any(m => m.Value.Item2.IsNullOrEmpty() == false );
        }
        return false;
    }
    
    public void GoToModSteamPage()
    {
        if (MissingMods.IsNullOrEmpty())
        {
            ClosePopup();
            return;
        }
        
        // Only the first entry with an ID is opened. If none match, FirstOrDefault returns a
        // default pair with a null key and value, which the check below catches.
        var missingModThatCanBeDownloaded = MissingMods.FirstOrDefault(m => m.Value.Item2.IsNullOrEmpty() == false );
        
        if (missingModThatCanBeDownloaded.Key.IsNullOrEmpty() || missingModThatCanBeDownloaded.Value == null)
        {
            ClosePopup();
            return;
        }
        
        string url = "https://steamcommunity.com/workshop/filedetails/?id=" +missingModThatCanBeDownloaded.Value.Item2;
        
        // With a valid Steam client the overlay is tried first. After a two-second LeanTween
        // delay, the system browser opens the address if the overlay is disabled, and the popup
        // closes either way.
        if (Steamworks.SteamClient.IsValid)
        {
            Steamworks.SteamFriends.OpenWebOverlay(url);

            LeanTween.delayedCall(2, () => 
            {
                if (!Steamworks.SteamUtils.IsOverlayEnabled)
                {
                    Application.OpenURL(url);
                }
                
                ClosePopup();
            });
        }
        else
        {
            Application.OpenURL(url);
            ClosePopup();
        }
    }

    private void ClosePopup()
    {
        gameObject.SetActive(false);
    }

    private void OnDisable()
    {
        MissingMods.Clear();
    }
}
