/*
 * Tooltip body that only forwards a hyperlink, plain or with a context string, to its
 * PCUIHyperlink.
 */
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
    public class PCUIDescriptiveTooltipContentWithHyperlink : VMDescriptiveTooltipContent
    {
        [SerializeField] private PCUIHyperlink Hyperlink = null;
        
        public void SetHyperlink(PCHyperlinkAsset hyperlinkAsset)
        {
            // A plain hyperlink has no context, so null is passed; the cast picks the string
            // overload.
            Hyperlink.SetupHyperlink(hyperlinkAsset, (string)null);
        }

        public void SetContextHyperlink(KeyValuePair<PCHyperlinkAsset, string> contextHyperlink)
        {
            Hyperlink.SetupHyperlink(contextHyperlink.Key, contextHyperlink.Value);
        }
    }
}
