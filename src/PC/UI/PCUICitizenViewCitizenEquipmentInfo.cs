/*
 * Shows the resource a citizen's logistic executor is carrying, taken from the executor's current
 * request when that request is a resource request. The label gets the resource icon, the executing
 * amount and the resource name as tooltip. The object is hidden when there is no executor, when
 * the request is not a resource request, or when the request has no resource.
 */
using TMPro;
using UnityEngine;
using Zenject;
using PC.Laws;
using PC.Logistics;
using PC.Citizens;
using PC.ViewModels;
using VM;

namespace PC.UI
{
    public class PCUICitizenViewCitizenEquipmentInfo : PCUIView
    {
        [SerializeField]
        private TextMeshProUGUI Header;

        [SerializeField]
        private PCUIBasicLabel ResourceElement;

        /// <summary>
        /// Initialize only sets this flag.
        /// </summary>
        private bool Initialized;

        public void Initialize()
        {
            if(!Initialized)
            {
                Initialized = true;
            }
        }

        public void Set(PCCitizen citizen, PCLogisticRequestExecutor pcLogisticRequestExecutor)
        {
            if(pcLogisticRequestExecutor)
            {
                // The as cast gives null for other request types, and the checks below then treat
                // that as nothing to show.
                PCLogisticRequestResource request = pcLogisticRequestExecutor.RequestExecuteCommand.GetRequest() as PCLogisticRequestResource;

                if(request && request.Resource)
                {
                    ResourceElement.SetIcon(request.Resource.Icon);
                    ResourceElement.SetValue(request.ExecutingAmount.ToString(), false);
                    ResourceElement.SetTooltip(request.Resource.GetName);
                }

                gameObject.SetActive(request && request.Resource);
            }
            else
            {
                gameObject.SetActive(false);
            }
        }
    }
}
