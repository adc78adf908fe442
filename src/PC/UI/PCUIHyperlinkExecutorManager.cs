/*
 * ScriptableObject that maps each hyperlink destination type to its executor and answers custom
 * activation requests raised by the hyperlink manager. PCUIHyperlink reads the map directly to
 * choose executors. This class routes requests that arrive as events to the matching executor.
 */
using System.Collections.Generic;
using PC.Hyperlinks;
using UnityEngine;
using VM;
using Zenject;

namespace PC.UI
{
    [CreateAssetMenuAttribute(fileName = "PCUIHyperlinkExecutorManager", menuName = "PC/UI/Hyperlink/Executor/ExecutorManager")]
    public class PCUIHyperlinkExecutorManager : VMSerializableScriptableObject
    {
        [Inject] private PCHyperlinkManager HyperlinkManager;

        public Dictionary<PCDataHyperlinksTuple.EDestination, PCUIHyperlinkExecutor> ExecutorByDestinationType =
            new Dictionary<PCDataHyperlinksTuple.EDestination, PCUIHyperlinkExecutor>();

        /// <summary>
        /// Zenject calls this injection method after injecting the fields. Unsubscribing first
        /// keeps the handler registered once even if Initialize runs more than once on this shared
        /// asset.
        /// </summary>
        [Inject]
        public void Initialize()
        {
            HyperlinkManager.RequestCustomHyperlinkActivationEvent -= OnRequestCustomHyperlinkActivation;
            HyperlinkManager.RequestCustomHyperlinkActivationEvent += OnRequestCustomHyperlinkActivation;
        }

        private void OnRequestCustomHyperlinkActivation(PCDataHyperlinksTuple.EDestination destination, PCDataHyperlinksTuple.EChildDestination childDestination, string[] targetIds)
        {
            // TryGetValue makes a request for a destination with no executor a silent no-op,
            // unlike the indexer used by PCUIHyperlink.
            if (ExecutorByDestinationType.TryGetValue(destination, out PCUIHyperlinkExecutor targetExecutor))
            {
                targetExecutor.TryExecuteHyperlinkByDestination(childDestination, targetIds);
            }
        }
    }
}
