/*
 * DisableGroup switches off every toggle found under this object. The Toggles property rescans the
 * children on every access and appends new toggles to a cached list that is never pruned. Toggles
 * that were seen once are therefore still switched off after leaving the hierarchy.
 */
using System.Collections.Generic;
using Sirenix.OdinInspector;
using UnityEngine;
using UnityEngine.UI;
using Sirenix.Utilities;
using System.Linq;
namespace PC.UI
{
    [RequireComponent(typeof(ToggleGroup))]
    public class SetToggleGroupOff : MonoBehaviour
    {
        [SerializeField]
        private ToggleGroup ToggleGroup = default;
        
        private List<Toggle> TogglesInternal = new List<Toggle>();
        private IEnumerable<Toggle> Toggles
        {
            get
            {
                var toggles = gameObject.GetComponentsInChildren<Toggle>();
                foreach (var toggle in toggles)
                {
                    if (!TogglesInternal.Contains(toggle))
                        TogglesInternal.Add(toggle);
                }

                return TogglesInternal;
            }
        }
        
        public void DisableGroup()
        {
            // Only toggles that are currently on are changed.
            Toggles.Where(toggle => toggle.isOn).ForEach(toggle => {toggle.isOn = false;});
        }
    }
}
