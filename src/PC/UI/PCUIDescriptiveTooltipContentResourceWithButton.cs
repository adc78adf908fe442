/*
 * Tooltip body for a resource that shows optional traits, a hyperlink, an unrest label and a
 * throw-away button. DisableAdditionalComponents hides every optional part and the decor
 * separator. Each setter then shows its own part, and most of them also turn the separator on.
 * Unrest text and the resource to throw away are not drawn here: they are written into the shared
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
using PC.Hyperlinks;

namespace PC.UI
{
    public class PCUIDescriptiveTooltipContentResourceWithButton : VMDescriptiveTooltipContent
    {
        [SerializeField] private PCUniversalTooltipViewModel UniversalTooltipViewModel;

        [SerializeField] private GameObject HyperlinkContainer = null;
        [SerializeField] private PCUIHyperlink Hyperlink = null;

        [SerializeField] private PCTraitInstancesViewModel TraitsViewModel = null;

        public void SetTraits(List<PCTraitInstance> traits)
        {
            // When IsNullOrEmpty reports no traits, the method returns before touching any object,
            // so the traits section and the separator stay as they were.
            if (traits.IsNullOrEmpty()) return;

            ActivateObjectWithDecor(TraitsViewModel.gameObject);
            TraitsViewModel.Set(traits);
        }

        public void SetHyperlink(PCHyperlinkAsset hyperlinkAsset)
        {
            ActivateObjectWithDecor(HyperlinkContainer);
            // The plain hyperlink has no context string, so null is passed; the cast picks the
            // string overload over the string[] one.
            Hyperlink.SetupHyperlink(hyperlinkAsset, (string)null);
        }

        public void SetContextHyperlink(KeyValuePair<PCHyperlinkAsset, string> contextHyperlink)
        {
            bool isValidHyperlink = contextHyperlink.Key != null;

            // A null key hides the container and returns without touching the separator. A valid
            // key shows both the container and the separator.
            HyperlinkContainer.TrySetActive(isValidHyperlink);

            if (!isValidHyperlink)
                return;

            DecorSeparator.TrySetActive(true);
            Hyperlink.SetupHyperlink(contextHyperlink.Key, contextHyperlink.Value);

        }

        public void SetContextHyperlinkMultipleTarger(KeyValuePair<PCHyperlinkAsset, string[]> contextHyperlink)
        {
            bool isValidHyperlink = contextHyperlink.Key != null;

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

        public GameObject UnrestLabel;

        public void SetUnrestLabel(string unrestString )
        {
            // SetAdditionalInfo is passed a single space rather than the unrest text. The text
            // itself goes to the view model below, and Set must follow the assignment for it to be
            // used.
            SetAdditionalInfo(" ");
            UnrestLabel.TrySetActive(true);
            UniversalTooltipViewModel.UnrestValueStringWithCap = unrestString;
            UniversalTooltipViewModel.Set();
        }

        public GameObject ThrowAwayButtonObject;
        public void SetResourceForThrowAwayButton(PCResource resource) {
            // Only stores the resource and refreshes the view model; ThrowAwayButtonObject's
            // active state is not changed here.
            UniversalTooltipViewModel.ResourceToThrowAway = resource;
            UniversalTooltipViewModel.Set();
        }

        private void ActivateObjectWithDecor(GameObject objetToActivateAlongsideWithDecor)
        {
            objetToActivateAlongsideWithDecor.TrySetActive(true);
            DecorSeparator.TrySetActive(true);
        }

        public GameObject DecorSeparator;

        public override void DisableAdditionalComponents()
        {
            ThrowAwayButtonObject.TrySetActive(false);
            HyperlinkContainer.TrySetActive(false);
            TraitsViewModel.gameObject.TrySetActive(false);
            UnrestLabel.TrySetActive(false);
            DecorSeparator.TrySetActive(false);
        }

        public override void BaseSetupCompleted()
        {
            // Runs after the base setup and sets the separator from the base class's check,
            // whatever state the setters above left it in.
            DecorSeparator.TrySetActive(ShouldDecorSeparatorBeVisible());
        }
    }
}
