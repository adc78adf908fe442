/*
 * Switches a set of canvas groups and objects between a locked and an unlocked look: Lock
 * brightens one canvas list, dims the other and flips two object lists, and Unlock reverses it.
 * The Locked flag makes repeated calls do nothing, and since it starts false, Unlock before any
 * Lock leaves the inspector setup unchanged.
 */
using System.Collections.Generic;
using UnityEngine;

namespace PC.UI
{
    public class PCUIViewLock : MonoBehaviour
    {
        [SerializeField] private List<CanvasGroup> CanvasGroupsToFadeOut = new List<CanvasGroup>();
        [SerializeField] private List<CanvasGroup> CanvasGroupsToFadeIn = new List<CanvasGroup>();
        [SerializeField] private List<GameObject> ObjectsToActivateOnLock = new List<GameObject>();
        [SerializeField] private List<GameObject> ObjectsToDeactivateOnLock = new List<GameObject>();
        
        private bool Locked;

        public void Lock()
        {
            if(Locked)
                return;
            
            Locked = true;
            SetCanvasGroupsAlpha(CanvasGroupsToFadeIn, true);
            SetCanvasGroupsAlpha(CanvasGroupsToFadeOut, false);
            
            ActivateGameObjects(ObjectsToActivateOnLock, true);
            ActivateGameObjects(ObjectsToDeactivateOnLock, false);
        }

        public void Unlock()
        {
            if(!Locked)
                return;
            
            Locked = false;
            
            SetCanvasGroupsAlpha(CanvasGroupsToFadeIn, false);
            SetCanvasGroupsAlpha(CanvasGroupsToFadeOut, true);
            
            ActivateGameObjects(ObjectsToActivateOnLock, false);
            ActivateGameObjects(ObjectsToDeactivateOnLock, true);
        }

        private void SetCanvasGroupsAlpha(List<CanvasGroup> canvasGroups, bool isActive)
        {
            // Inactive groups are only dimmed to half alpha, not hidden; interactable and raycast
            // settings are not touched.
            var alpha = isActive ? 1f : 0.5f;
            foreach (var canvasGroup in canvasGroups)
                canvasGroup.alpha = alpha;
        }

        private void ActivateGameObjects(List<GameObject> gameObjects, bool isActive)
        {
            foreach (var gameObject in gameObjects)
                gameObject.TrySetActive(isActive);
        }
    }
}
