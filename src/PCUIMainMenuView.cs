/*
 * Raises EventOnWindowOpened and EventOnWindowClosed when this view is enabled and disabled. It
 * turns the input manager's pause-menu event into EventCloseWindow, but only while the view is
 * active.
 */
using PC.PCInput;
using UnityEngine;
using UnityEngine.Events;
using Zenject;

public class PCUIMainMenuView : MonoBehaviour
{
    [Inject] private IInputManager InputManager; 
    
    [SerializeField] public UnityEvent EventOnWindowClosed;
    [SerializeField] public UnityEvent EventOnWindowOpened;
    [SerializeField] public UnityEvent EventCloseWindow;

    private void Awake()
    {
        // Removing before adding keeps at most one subscription of this handler on the input
        // manager.
        InputManager.EventPauseMenu -= OnEventUICancelButtonDown;
        InputManager.EventPauseMenu += OnEventUICancelButtonDown;
    }

    private void OnDestroy()
    {
        InputManager.EventPauseMenu -= OnEventUICancelButtonDown;
    }

    private void OnEnable()
    {
        EventOnWindowOpened?.Invoke();
    }

    private void OnDisable()
    {
        EventOnWindowClosed?.Invoke();
    }

    private void OnEventUICancelButtonDown()
    {
        // The subscription lasts from Awake to OnDestroy, so pause input also arrives while the
        // view is hidden; this check ignores it then.
        if(this.isActiveAndEnabled) 
            EventCloseWindow?.Invoke();
    }
}
