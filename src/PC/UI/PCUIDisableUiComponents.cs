/*
 * Switches a serialized list of UI GameObjects together: HideObjects deactivates every entry and
 * ShowObjects reactivates every entry, both in list order.
 */
using System.Collections.Generic;
using UnityEngine;

namespace PC.UI
{
    public class PCUIDisableUiComponents : MonoBehaviour
    {
        [SerializeField]
        public List<GameObject> UiObjectsToHide;

        public void HideObjects()
        {
            foreach(var go in UiObjectsToHide)
            {
                go.SetActive(false);
            }
        }

        public void ShowObjects()
        {
            foreach(var go in UiObjectsToHide)
            {
                go.SetActive(true);
            }
        }
    }

}
