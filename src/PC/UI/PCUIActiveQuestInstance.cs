/*
 * On each enable, shows the objectives list container only when the UI controller reports the
 * quest window inactive, and hides it while that window is open.
 */
using UnityEngine;
using VM;
using VM.MVVM;
using PC.ViewModels;
using PC.Extensions;
using Zenject;

namespace PC.UI
{
    public class PCUIActiveQuestInstance : MonoBehaviour
    {
        [Inject] IUIController UIController;
        
        [SerializeField] GameObject ObjectivesListContainer;
        
        void OnEnable()
        {
            HideObjectivesListContainerIfQuestWindowActive();
        }

        void HideObjectivesListContainerIfQuestWindowActive()
        {
            ObjectivesListContainer.TrySetActive(!UIController.QuestWindowActive());
        }
    }
}
