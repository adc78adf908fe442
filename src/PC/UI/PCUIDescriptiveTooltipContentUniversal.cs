/*
 * Tooltip body that can show many optional sections: traits, hyperlinks, a resource list, an
 * ideology board, unrest, tribe emblems, deconstruction locks and a key shortcut.
 * DisableAdditionalComponents hides all of them and the decor separator. Each setter fills its
 * view model and then shows its container, so only sections that receive data become visible.
 * Unrest text and deconstruction locks are not drawn directly: they are written into the shared
 * universal tooltip view model, which is then refreshed with Set. BaseSetupCompleted sets the
 * separator from the base class's ShouldDecorSeparatorBeVisible result.
 */
using System;
using Rewired;
using UnityEngine;
using UnityEngine.UI;
using VM;
using TMPro;
using System.Collections.Generic;
using PC.ViewModels;
using DG.Tweening;
using PC.Traits;
using Zenject;
using PC.TechTree;
using PC.PCInput;
using PC.Citizens;
using PC.Hyperlinks;

namespace PC.UI
{
    public class PCUIDescriptiveTooltipContentUniversal : VMDescriptiveTooltipContent
    {
        [SerializeField] PCUniversalTooltipViewModel UniversalTooltipViewModel;

        [SerializeField] private GameObject HyperlinkContainer = null;
        [SerializeField] private PCUIHyperlink Hyperlink = null;

        [SerializeField] private PCTraitInstancesViewModel TraitsViewModel = null;

        public void SetTraits(List<PCTraitInstance> traits)
        {
            // When IsNullOrEmpty reports no traits, the method returns early and the traits
            // section keeps the state DisableAdditionalComponents left it in.
            if (traits.IsNullOrEmpty()) return;

            ActivateObjectWithDecor(TraitsViewModel.gameObject);
            TraitsViewModel.Set(traits);
        }

        public void SetHyperlink(PCHyperlinkAsset hyperlinkAsset)
        {
            ActivateObjectWithDecor(HyperlinkContainer);
            // No context string exists for a plain hyperlink, so null is passed; the cast selects
            // the string overload.
            Hyperlink.SetupHyperlink(hyperlinkAsset, (string)null);
        }

        public void SetContextHyperlink(KeyValuePair<PCHyperlinkAsset, string> contextHyperlink)
        {
            bool isValidHyperlink = contextHyperlink.Key != null;

            // The container's visibility follows the key's validity. Only a non-null key goes on
            // to turn the separator on and set up the link.
            HyperlinkContainer.TrySetActive(isValidHyperlink);

            if (!isValidHyperlink)
                return;

            DecorSeparator.TrySetActive(true);
            Hyperlink.SetupHyperlink(contextHyperlink.Key, contextHyperlink.Value);

        }

        public void SetContextHyperlinkMultipleTarger(KeyValuePair<PCHyperlinkAsset, string[]> contextHyperlink)
        {
            bool isValidHyperlink = contextHyperlink.Key != null;

            // Same flow as SetContextHyperlink, but the context is an array of target strings,
            // which reaches the string[] overload of SetupHyperlink.
            HyperlinkContainer.TrySetActive(isValidHyperlink);

            if (!isValidHyperlink)
                return;

            DecorSeparator.TrySetActive(true);
            Hyperlink.SetupHyperlink(contextHyperlink.Key, contextHyperlink.Value);
        }

        public void SetCustomHyperlink(Tuple<PCDataHyperlinksTuple.EDestination, PCDataHyperlinksTuple.EChildDestination, string[]> customData)
        {
            ActivateObjectWithDecor(HyperlinkContainer);
            Hyperlink.SetupHyperlink(customData.Item1, customData.Item2, customData.Item3);
        }

        [SerializeField]
        private PCResourceSetTooltipViewModel ResourcesListViewModel;
        [SerializeField]
        private GameObject ResourcesListContainer;

        [SerializeField]
        private PCCitizenIdeologyBoardViewModel IdeologyBoardViewModel;
        public GameObject IdeologyBoardContainer;
        
        public GameObject UnrestLabel;
        
        [SerializeField] private PCTooltipTribeEmblemsViewModel TooltipTribeEmblemsViewModel;
        [SerializeField] private GameObject TribeEmblemsContainer;

        public GameObject DeconstructionLocksModule;
        public GameObject DecorSeparator;

        public void SetResourcesList(PCResourceSet resourceSet)
        {
            // Returns early when the set converts to false, so the list container stays hidden.
            if (!resourceSet) return;

            // The view model is filled before its container and the separator are shown.
            ResourcesListViewModel.Set(resourceSet);
            ActivateObjectWithDecor(ResourcesListContainer);
        }

        public void SetIdeologyBoard(PCCitizenTribe ideologyBoardModel)
        {
            if (!ideologyBoardModel) return;

            IdeologyBoardViewModel.Set(ideologyBoardModel);
            ActivateObjectWithDecor(IdeologyBoardContainer);
        }

        public void SetUnrestLabel(string unrestString )
        {
            // SetAdditionalInfo receives a single space. The unrest text goes to the universal
            // view model, so Set must run after the field is assigned.
            SetAdditionalInfo(" ");
            UnrestLabel.TrySetActive(true);
            UniversalTooltipViewModel.UnrestValueStringWithCap = unrestString;
            UniversalTooltipViewModel.Set();
        }

        public void SetTribeWorkforceEmblems(PCCitizenWorkforceSkillSlots skillSlots)
        {
            // Emblems are shown without the decor separator, unlike the other sections.
            if (!skillSlots) return;

            TooltipTribeEmblemsViewModel.Set(skillSlots);
            
            TribeEmblemsContainer.TrySetActive(true);
        }

        public void SetDeconstructionLocks(List<PCDerelictModuleLock> deconstructionLocks)
        {
            // The list is stored and the view model refreshed even when it is null or empty, so
            // locks from a previous setup are replaced. The separator is then switched off whether
            // or not any locks exist.
            UniversalTooltipViewModel.DeconstructionLocks = deconstructionLocks;
            UniversalTooltipViewModel.Set();
            DecorSeparator.TrySetActive(false);
            
            // The locks module is shown only when at least one lock is given.
            if (deconstructionLocks.IsNullOrEmpty()) return;
           
            DeconstructionLocksModule.TrySetActive(true);
        }
        
        public GameObject KeyShortcutContainer;
        public PCKeyShortcutBinderViewModel KeyShortcutViewModel;
        public void SetKeyShortcut(PCInputActionBindingHelper keyBinder)
        {
            // With no binder, or no primary key bound (KeyCode.None), nothing is set and the
            // shortcut container stays hidden.
            if (keyBinder == null || keyBinder.CurrentKeyCodePrimary == KeyCode.None) return;
            
            KeyShortcutViewModel.Set(keyBinder);
            KeyShortcutContainer.TrySetActive(true);
        }

        /// <summary>
        /// Shared by most setters: shows one section together with the decor separator.
        /// </summary>
        private void ActivateObjectWithDecor(GameObject objetToActivateAlongsideWithDecor)
        {
            objetToActivateAlongsideWithDecor.TrySetActive(true);
            DecorSeparator.TrySetActive(true);
        }

        public override void DisableAdditionalComponents()
        {
            IdeologyBoardContainer.TrySetActive(false);
            ResourcesListContainer.TrySetActive(false);
            HyperlinkContainer.TrySetActive(false);
            TraitsViewModel.gameObject.TrySetActive(false);
            UnrestLabel.TrySetActive(false);
            DeconstructionLocksModule.TrySetActive(false);
            DecorSeparator.TrySetActive(false);
            TribeEmblemsContainer.TrySetActive(false);
            KeyShortcutContainer.TrySetActive(false);
        }

        public override void BaseSetupCompleted()
        {
            // Runs after the base setup and sets the separator from the base class's check,
            // replacing whatever state the setters left.
            DecorSeparator.TrySetActive(ShouldDecorSeparatorBeVisible());
        }
    }
}
