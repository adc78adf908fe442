/*
 * Fills the exploration tooltip: a fixed header, an optional coloured terrain line from the shared
 * terrain cache followed by a blank line, the exploration description, and an instruction line
 * that appears only outside hover. The component remembers the exploration point it was last set
 * up for. While it is enabled, it scales the shared tooltip controller's offset, and on disable it
 * restores the default of 10.
 */
using PC.Extensions;
using PC.Logistics;
using PC.Traits;
using TMPro;
using UnityEngine;
using Object = UnityEngine.Object;
using Random = UnityEngine.Random;
using VM;
using UnityEngine.UI;
using UnityEngine.Events;
using Zenject;

namespace PC.UI
{
    public class PCUITooltipContentExplorationSelection : VMFixedTooltipContent
    {
        [Inject] private PCDefaults Defaults;
        
        [SerializeField]
        private TextMeshProUGUI HeaderText;
        [SerializeField]
        private TextMeshProUGUI DescriptionText;
        [SerializeField]
        private TextMeshProUGUI ActionText;
        
        public PCLogisticExplorationPoint ExplorationPoint { get; private set; }
        
        /// <summary>
        /// Terrain text is prepended only when a terrain asset is passed. The exploration point is
        /// stored last, after all text has been set.
        /// </summary>
        public void Setup(PCLogisticExplorationPoint explorationPoint, bool onHover = false, PCTileDefinitionAsset terrainType = null)
        {
            SetTooltipOffsetForSearchFlag();
            var localisedHeaderString = LocalizationStaticKeys.TOOLTIPDESCRIPTIONS_ExplorationHeader.GetTranslationFromId();
            if (!HeaderText.Equals(localisedHeaderString))
            {
                HeaderText.SetText(localisedHeaderString);
            }
            
            string terrainInfo = "";
            if (terrainType != null)
            {
                terrainInfo += $"{PCUITooltipContentDepositGroup.GetTerrainInfo(terrainType, Defaults)}\n\n";
            }

            terrainInfo += LocalizationStaticKeys.TOOLTIPDESCRIPTIONS_ExplorationDescription
                .GetTranslationFromId();
            if (!DescriptionText.Equals(terrainInfo))
            {
                DescriptionText.SetText(terrainInfo);
            }
            
            // The instruction line is hidden on hover and only translated and set when it will be
            // shown.
            ActionText.gameObject.SetActive(!onHover);
            if (!onHover)
            {
                var localisedDescriptionString = LocalizationStaticKeys.TOOLTIPDESCRIPTIONS_ExplorationInstruction
                    .GetTranslationFromId();
                if (!ActionText.Equals(localisedDescriptionString))
                {
                    ActionText.SetText(localisedDescriptionString);
                }
            }

            ExplorationPoint = explorationPoint;
        }

        private void OnDisable()
        {
            VMFixedTooltipController.Get().TooltipOffset = 10;
        }
        
        private void OnEnable()
        {
            SetTooltipOffsetForSearchFlag();
        }
        
        private void SetTooltipOffsetForSearchFlag()
        {
            // Same scaled offset as the deposit tooltip: 200 times the world x scale.
            VMFixedTooltipController.Get().TooltipOffset = (int)(200 * transform.lossyScale.x);
        }
    }
}
