/*
 * Collects the PCUIDeactivateOnGameStart components under this object at Awake, and on HideObjects
 * forces each one to hide regardless of earlier shows or enables.
 */
using System.Collections.Generic;
using UnityEngine;

namespace PC.UI
{
    public class PCUIModuleActivator : MonoBehaviour
    {
        private List<PCUIDeactivateOnGameStart> RegisteredObjects = new List<PCUIDeactivateOnGameStart>();
        private void Awake()
        {
            // Inactive children are not collected, since includeInactive defaults to false.
            foreach (PCUIDeactivateOnGameStart sample in gameObject.GetComponentsInChildren<PCUIDeactivateOnGameStart>())
            {
                RegisteredObjects.Add(sample);
            }
        }

        public void HideObjects()
        {
            foreach (PCUIDeactivateOnGameStart objectToDisable in RegisteredObjects)
            {
                objectToDisable.TryHide(true);
            }
        }
    }
}
