/*
 * Keeps the district-divide info popup's model in step with the clusters view and the current
 * input device. Showing or hiding the clusters view sets ShowInfoWindow on one shared model, which
 * is handed to the serialized view model once in Start. While the window is shown, Update compares
 * the divide-editing state and the joystick flag with last frame's values and rebuilds the
 * translated text only when one of them changes. OnEnable also rebuilds the text once.
 */
using PC.Extensions;
using PC.PCInput;
using PC.TerrainGrid;
using PC.ViewModels;
using UnityEngine;
using Zenject;

namespace PC.UI
{
    public class ClusterViewInfoPopupController : MonoBehaviour
    {
        [Inject(Id = EViewType.Clusters)]
        private LazyInject<IView> ViewClusters;
        
        /// <summary>
        /// This single model instance goes to the view model in Start, and every later write lands
        /// on this same object.
        /// </summary>
        private PCDistrictDivideInfoModel _DivideDistrictsModel = new PCDistrictDivideInfoModel();
        [Inject] private LazyInject<PCClusterDivideSelectionController> ClustesDivideSelectionController;
        [Inject]
        IInputManager InputManager;
        bool _InfoChanged;
        bool _WasJoystick;
        
        [SerializeField]
        PCDistrictDivideInfoViewModel DistrictDivideInfoViewModel;
        /// <summary>
        /// Read through the lazy injection on each access, so it gives the selection controller's
        /// editing state at the moment of the call.
        /// </summary>
        bool _ClusterDividerActive => ClustesDivideSelectionController.Value.IsActiveEditing();
        /// <summary>
        /// Picks the divide key while editing is active and the how-to-open key otherwise, then
        /// appends _GAMEPAD for joystick input before translating. For example, active editing on a
        /// gamepad translates the DivideDistrictInfo key ending in _GAMEPAD.
        /// </summary>
        string GetProperWindowContent()
        {
            string ending = _ClusterDividerActive
                ? LocalizationStaticKeys.NOTIFICATIONS_DivideDistrictInfo
                : LocalizationStaticKeys.NOTIFICATIONS_DivideDistrictHowToOpenInfo;
            if (InputManager.IsJoystick)
            {
                ending += "_GAMEPAD";
            }

            return ending.GetTranslationFromId();
        }
        
        private void Start()
        {
            // OnDestroy removes these same two handlers.
            ViewClusters.Value.EventShow += ViewClustersOnEventShow;
            ViewClusters.Value.EventHide += ViewClustersOnEventHide;

            // The popup starts hidden until the clusters view raises EventShow.
            _DivideDistrictsModel.ShowInfoWindow = false;

            // Unity's null check on the serialized reference means no model is bound when the
            // field is left unassigned.
            if (DistrictDivideInfoViewModel)
                DistrictDivideInfoViewModel.Set(_DivideDistrictsModel);

        }
        private void OnEnable()
        {
            _DivideDistrictsModel.InfoContent = GetProperWindowContent();
        }

        private void OnDestroy()
        {
            ViewClusters.Value.EventShow -= ViewClustersOnEventShow;
            ViewClusters.Value.EventHide -= ViewClustersOnEventHide;

        }

        private void ViewClustersOnEventShow()
        {
            _DivideDistrictsModel.ShowInfoWindow = true;

        }

        private void ViewClustersOnEventHide()
        {
            _DivideDistrictsModel.ShowInfoWindow = false;
            
        }
        

        private void Update()
        {
            // While the popup is hidden, the last-frame flags are not updated either. The first
            // shown frame therefore compares against the values from before it was hidden.
            if (!_DivideDistrictsModel.ShowInfoWindow)
                return;
            // _InfoChanged and _WasJoystick hold the divide state and input device seen last frame,
            // so the text is rebuilt only when either flips, not every frame.
            if (_InfoChanged != _ClusterDividerActive || _WasJoystick != InputManager.IsJoystick)
            {
                _DivideDistrictsModel.InfoContent = GetProperWindowContent();
            }

            _InfoChanged = _ClusterDividerActive;
            _WasJoystick = InputManager.IsJoystick;
        }
    }
}
