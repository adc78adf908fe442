/*
 * Binds a selectable UI element to a hyperlink destination and runs it when the element is
 * selected. A hyperlink asset, or a destination with child ids passed in directly, picks an
 * executor from the injected executor manager by destination type. The label text, the button's
 * interactable state and a content-lock warning tooltip then come from that executor. Setup calls
 * and OnEnable refresh both the executor and the content. Execute later picks the arguments from
 * whichever setup ran last.
 */
using System;
using System.Collections.Generic;
using PC.Extensions;
using PC.Hyperlinks;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Zenject;

namespace PC.UI
{
    [RequireComponent(typeof(Selectable))]
    public class PCUIHyperlink : MonoBehaviour, ISelectHandler
    {

        /// <summary>
        /// Looked up by destination through its indexer, so a destination with no registered
        /// executor throws KeyNotFoundException in the setup paths below.
        /// </summary>
        [Inject] private PCUIHyperlinkExecutorManager UIHyperlinkExecutorManager;

        public PCHyperlinkAsset Hyperlink;
        private PCUIHyperlinkExecutor HyperlinkExecutor;

        [SerializeField] private VM.VMFixedTooltip Tooltip;
        [SerializeField] private TextMeshProUGUI TextLabel;
        [SerializeField] private Button HyperlinkButton;

        private string ContextChildID;
        private string[] ContextChildIDs;

        /// <summary>
        /// Set only by the destination-based overload; while non-null it makes Execute ignore the
        /// asset and use this child destination and these ids instead.
        /// </summary>
        private Tuple<PCDataHyperlinksTuple.EChildDestination, string[]> CustomHyperlinkData;

        /// <summary>
        /// A null asset keeps the previously assigned Hyperlink, so this can change only the
        /// context id. Clearing the id array makes Execute fall through to the single-id branch.
        /// </summary>
        public void SetupHyperlink(PCHyperlinkAsset hyperlinkAsset, string contextChildId = null)
        {
            if (hyperlinkAsset)
            {
                Hyperlink = hyperlinkAsset;
            }
            ContextChildID = contextChildId;
            ContextChildIDs = null;

            RefreshExecutor();
        }

        /// <summary>
        /// Mirror of the single-id overload: the single id is cleared so Execute takes the multi-id
        /// branch whenever the array is non-empty.
        /// </summary>
        public void SetupHyperlink(PCHyperlinkAsset hyperlinkAsset, string[] contextChildIds = null)
        {
            if (hyperlinkAsset)
            {
                Hyperlink = hyperlinkAsset;
            }
            ContextChildID = null;
            ContextChildIDs = contextChildIds;

            RefreshExecutor();
        }

        /// <summary>
        /// Unlike the asset overloads, Hyperlink is left as it was. Execute still uses the custom
        /// data, because the id fields are cleared and CustomHyperlinkData is non-null.
        /// </summary>
        public void SetupHyperlink(PCDataHyperlinksTuple.EDestination destination, PCDataHyperlinksTuple.EChildDestination childDestination, string[] contextChildIds = null)
        {
            ContextChildIDs = null;
            ContextChildID = null;

            HyperlinkExecutor = UIHyperlinkExecutorManager.ExecutorByDestinationType[destination];
            CustomHyperlinkData = new Tuple<PCDataHyperlinksTuple.EChildDestination, string[]>(childDestination, contextChildIds);

            RefreshContent();
        }

        private void RefreshExecutor()
        {
            if (!Hyperlink) return;

            // Dropping custom data returns control to the asset. Because OnEnable also calls this,
            // re-enabling the component after a destination-based setup discards that setup
            // whenever an asset is assigned.
            CustomHyperlinkData = null;

            // The cached executor is reused while its Target still matches the asset's
            // destination; it is looked up again only when missing or mismatched.
            if (!HyperlinkExecutor || HyperlinkExecutor.Target != Hyperlink.Destination)
            {
                HyperlinkExecutor = UIHyperlinkExecutorManager.ExecutorByDestinationType[Hyperlink.Destination];
            }

            RefreshContent();
        }

        private void RefreshContent()
        {
            // Both a tooltip and an executor are needed to show anything; otherwise only the label
            // is hidden and the button state is left as it was.
            if (Tooltip && HyperlinkExecutor)
            {
                if (HyperlinkButton)
                {
                    HyperlinkButton.interactable = HyperlinkExecutor.IsExecutable();
                }

                Tooltip.enabled = false;

                var hyperlinkTargetName = HyperlinkExecutor.GetTargetLocalizedName();
                var hyperlinkVariablesDictionary = new Dictionary<string, string>()
                {
                    {"Target", hyperlinkTargetName},
                };

                // Task destinations get a fixed storage-task-list label. Every other destination
                // gets a generated description with the executor's localized target name in the
                // "Target" variable.
                var hyperlinkTooltipDescriptionText =
                    HyperlinkExecutor.Target == PCDataHyperlinksTuple.EDestination.Task ? LocalizationStaticKeys.BUILDINGPANEL_ShowStorageTaskListButtonLabel.GetTranslationFromId() :
                    LocalizationStaticKeys.TOOLTIPDESCRIPTIONS_HyperlinkGeneratedDescription.GetTranslationFromId(hyperlinkVariablesDictionary);

                // The tooltip stays disabled unless the target is content-locked, and then it
                // shows only a warning built from the same variables.
                if (HyperlinkExecutor.HasContentLock())
                {
                    Tooltip.enabled = true;
                    Tooltip.Content<VM.VMDescriptiveTooltipContent>().Setup("", "", "",
                        LocalizationStaticKeys.TOOLTIPDESCRIPTIONS_HyperlinkGeneratedWarning.GetTranslationFromId(hyperlinkVariablesDictionary));
                }

                if (TextLabel)
                {
                    TextLabel.gameObject.TrySetActive(true);
                    TextLabel.text = hyperlinkTooltipDescriptionText;
                }

                return;
            }

            if (TextLabel)
            {
                TextLabel.gameObject.TrySetActive(false);
            }
        }

        private void OnEnable()
        {
            RefreshExecutor();
        }

        private void Execute()
        {
            // Priority: several ids, then the asset with one id or its own, then custom
            // destination data; with none set, selecting does nothing.
            if (!ContextChildIDs.IsNullOrEmpty())
            {
                HyperlinkExecutor.TryExecuteHyperlinkByAsset(Hyperlink, ContextChildIDs);
            }
            else if (Hyperlink && CustomHyperlinkData == null)
            {
                HyperlinkExecutor.TryExecuteHyperlinkByAsset(Hyperlink, ContextChildID);
            }
            else if (CustomHyperlinkData != null)
            {
                HyperlinkExecutor.TryExecuteHyperlinkByDestination(CustomHyperlinkData.Item1, CustomHyperlinkData.Item2);
            }
        }

        /// <summary>
        /// Navigating onto the element (selection), not a click, triggers the hyperlink.
        /// </summary>
        public void OnSelect(BaseEventData eventData)
        {
            Execute();
        }
    }
}
