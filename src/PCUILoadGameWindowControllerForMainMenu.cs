/*
 * Handles the pause input for the main menu's load window. A press first closes any open popups
 * listed in Popups. Only a press with none open raises EventViewHidden so the window itself can be
 * hidden.
 */
using System.Collections.Generic;
using PC.PCInput;
using UnityEngine;
using UnityEngine.Events;
using Zenject;

public class PCUILoadGameWindowControllerForMainMenu : MonoBehaviour
{
    [Inject] private IInputManager InputManager;
    
    [SerializeField] private List<GameObject> Popups = new List<GameObject>();

    [SerializeField] public UnityEvent EventViewHidden;
    
    public void OnEnable()
    {
        // Removing the handler before adding it keeps a single subscription across repeated
        // enables.
        InputManager.EventPauseMenu -= OnEventUICancelButtonDown;
        InputManager.EventPauseMenu += OnEventUICancelButtonDown;
    }
    
    private void OnDisable()
    {
        InputManager.EventPauseMenu -= OnEventUICancelButtonDown;
    }
    
    private void OnEventUICancelButtonDown()
    {
        var shouldSkipClosingWindow = false;
        foreach (var popup in Popups)
        {
            if (!popup.activeSelf) continue;
            popup.SetActive(false);
            shouldSkipClosingWindow = true;
        }

        // If a popup was closed, that press is used up and the window stays.
        if (shouldSkipClosingWindow) return;
        
        if (isActiveAndEnabled) EventViewHidden?.Invoke();
    }
    
    /// <summary>
    /// Closes popups without raising EventViewHidden.
    /// </summary>
    public void HidePopupsOnWindowHide()
    {
        foreach (var popup in Popups)
        {
            if (popup.activeSelf)
            {
                popup.SetActive(false);
            }
        }
    }
}
