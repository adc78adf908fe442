/*
 * A panel that refreshes the tech tree manager view model and the perk view model together, and
 * that maps a bool onto the base Show and Hide.
 */
using PC.ViewModels;
using Sirenix.OdinInspector;
using UnityEngine;
using PC.PCInput;
using PC.TechTree;
using PC.UI;
using VM;
using Zenject;

namespace PC.UI
{
    public class PCUITechTreePropertiesView : PCUIAnimatedPanelView
    {
        [SerializeField]
        private PCTechTreeManagerViewModel TechTreeManagerViewModel;
        [SerializeField]
        private PCTechTreePerkViewModel PerkViewModel;
        
        public void Refresh()
        {
            TechTreeManagerViewModel.Refresh();
            PerkViewModel.Refresh();
        }

        public void ToggleShowState(bool active)
        {
            if (active)
            {
                Show();
            }
            else
            {
                Hide();
            }
        }
        
        /// <summary>
        /// Uninstall runs before the base destroy logic.
        /// </summary>
        protected override void OnDestroy()
        {
            Uninstall();
            base.OnDestroy();
        }
    }
}
