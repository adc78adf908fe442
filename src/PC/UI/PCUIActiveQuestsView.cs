/*
 * Initialize passes the derelict encounter manager, read from the derelict modules data manager's
 * current state, to the serialized view model; nothing else in this class updates it.
 */
using VM;
using PC.ViewModels;
using PC.Buildings;
using UnityEngine;
using Zenject;

namespace PC.UI
{
    public class PCUIActiveQuestsView : MonoBehaviour
    {
        [Inject] PCBuildingDerelictModulesDataManager DerelictModulesDataManager;
        [SerializeField] PCDerelictEncounterManagerViewModel DerelictEncounterManagerViewModel;
        
        public void Initialize()
        {
            DerelictEncounterManagerViewModel.Set(DerelictModulesDataManager.GetState().DerelictEncounterManager);
        }
    }
}
