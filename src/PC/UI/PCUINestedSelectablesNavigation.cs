/*
 * Gives a Selectable a list of the other Selectables under it in the hierarchy, plus a ToggleGroup
 * field set in the Inspector.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using Zenject;

namespace PC.UI
{
    [RequireComponent(typeof(Selectable))]
    public class PCUINestedSelectablesNavigation : MonoBehaviour
    {
        [SerializeField] public ToggleGroup MyToggleGroup;
        
        public List<Selectable> NestedSelectables
        {
            get
            {
                // The list is rebuilt on every access. GetComponentsInChildren includes this
                // object's own Selectable and skips inactive children, so the main Selectable is
                // removed from the result.
                List<Selectable> selectables = GetComponentsInChildren<Selectable>().ToList();
                if(selectables.Contains(MainSelectable))
                    selectables.Remove(MainSelectable);
                return selectables;
            }
        }

        /// <summary>
        /// RequireComponent keeps a Selectable on this object, and it is looked up again on each
        /// access.
        /// </summary>
        public Selectable MainSelectable => GetComponent<Selectable>();
        
        private void OnEnable()
        {
            foreach (Selectable selectable in NestedSelectables)
            {
            }
        }
        
        void OnNestedSelectableSelected()
        {
        }

        void OnNestedSelectableDeselected()
        {
        }
    }
}
