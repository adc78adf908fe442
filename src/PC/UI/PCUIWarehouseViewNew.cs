/*
 * A warehouse panel that reuses one workforce view's own fill and clear buttons and wires them to
 * that view's worker actions. Injection runs Initialize, which caches the buttons and their root
 * from the workforce view and fills three fixed tooltips with English text. Setup therefore
 * depends on injection having run first. Setup configures the workforce view for the warehouse's
 * request handler, shows the button row, replaces any earlier click listeners and then shows the
 * panel.
 */
using UnityEngine;
using UnityEngine.UI;
using Zenject;
using PC;

namespace PC.UI
{
    public class PCUIWarehouseViewNew : PCUIView
    {
        #region Properties
        
        [SerializeField] private PCUIWorkforceView Workforce;
        [SerializeField] private PCUIWorkforceView PortersWorkforce;
        
        private Button FillWithWorkersButton;
        private Button ClearWorkersButton;
        private RectTransform ButtonsRoot;
        #endregion

        #region Tooltips
        
        [Header("Tooltips")]
        [SerializeField] private VM.VMFixedTooltip BuildersTooltip;
        [SerializeField] private VM.VMFixedTooltip PortersTooltip;
        [SerializeField] private VM.VMFixedTooltip ScavengersTooltip;
        
        #endregion

        #region Monobehaviour
        
        /// <summary>
        /// Zenject calls this after field injection; Workforce must already be assigned in the
        /// inspector, because the button references are read from it here.
        /// </summary>
        [Inject]
        void Initialize()
        {
            FillWithWorkersButton = Workforce.GetFillWithWorkersButton;
            ClearWorkersButton = Workforce.GetClearWorkersButton;
            ButtonsRoot = Workforce.GetButtonsRoot;
            SetTooltips();
        }
        #endregion

        #region Functions

        public void Setup(PCBuildingInstance buildingInstance, PCBuildingFunctionResourceWarehouse warehouse)
        {
            Workforce.Setup(buildingInstance, PCUIWorkforceView.WorkforceType.Workers, warehouse.RequestHandler.Workforce, 
                true,
                false,
                true);
            
            ButtonsRoot.gameObject.SetActive(true);
            
            // Clearing first means a panel that is set up again for another warehouse drops the
            // previous listeners, so each click runs its action once.
            FillWithWorkersButton.onClick.RemoveAllListeners();
            ClearWorkersButton.onClick.RemoveAllListeners();
            
            FillWithWorkersButton.onClick.AddListener(FillWithWorkers);
            ClearWorkersButton.onClick.AddListener(ClearWorkers);
            
            Show();
        }

        void FillWithWorkers()
        {
            Workforce.FillWithWorkers();
        }

        void ClearWorkers()
        {
            Workforce.ClearWorkers();
        }

        void SetTooltips()
        {
            // Tooltip text is set once at injection with fixed strings, not per building, so it is
            // the same for every warehouse shown.
            BuildersTooltip.Content<VM.VMDescriptiveTooltipContent>().Setup("Builders", "Builders work at construction sites and supply them with required materials.", "", "");
            PortersTooltip.Content<VM.VMDescriptiveTooltipContent>().Setup("Porters", "Porters carry goods between your buildings, supplying production and delivering processed goods to their warehouses.", "", "");
            ScavengersTooltip.Content<VM.VMDescriptiveTooltipContent>().Setup("Scavengers", "Scavengers find and recover goods from ruined buildings and carry them to their warehouses.", "", "");
        }
        #endregion
    }
}
