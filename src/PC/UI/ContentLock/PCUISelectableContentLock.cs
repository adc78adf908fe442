/*
 * Keeps a sibling Selectable's interactable flag in step with one content lock type: Start applies
 * the manager's current lock state and registers OnLockChanged, which updates the flag on each
 * later change.
 */
using PC.ContentLock;
using System;
using UnityEngine;
using UnityEngine.UI;
using Zenject;

namespace PC.UI.ContentLock
{
    [RequireComponent(typeof(Selectable))]
    public class PCUISelectableContentLock : MonoBehaviour
    {
        public PCContentLockManagerState.EContentLockType ContentLockType;
        [Inject] private PCContentLockManager ContentLockManager;
        private Selectable Selectable;

        public event Action EventSelectableUnlocked;

        public void Start()
        {
            Selectable = gameObject.GetComponent<Selectable>();

            if (!Selectable)
            {
                return;
            }

            Selectable.interactable = !ContentLockManager.IsLockTypeActive(ContentLockType);
            ContentLockManager.AddLockChangeCallback(ContentLockType, OnLockChanged);
        }

        public void OnLockChanged( bool isLocked )
        {
            if( Selectable )
            {
                Selectable.interactable = !isLocked;
                // Raised on every lock change that reaches a live Selectable, locking as well as
                // unlocking, so listeners must read the state themselves.
                EventSelectableUnlocked?.Invoke();
            }
        }
    }
}
