/*
 * Keeps one condition row per quest objective, in list order, and reuses rows through a pool.
 * Assigning QuestObjectives first deactivates and pools the rows whose objective is gone, then
 * walks the list. Known objectives are refreshed and moved to their index, and new ones take a
 * pooled row or a fresh one from the factory. The dictionary and the pool hold all the state.
 */
using System.Collections.Generic;
using System.Linq;
using PC.Quests;
using UnityEngine;
using PC.ViewModels;
using UnityEngine.UI;
using VM;
using Zenject;

namespace PC.UI
{
    public class PCUIQuestObjectiveInstantioner : MonoBehaviour
    {
        #region Static Reference
         
        [SerializeField] private PCQuestConditionInstanceViewModel ObjectToCreatePrefab = null;
        [SerializeField] private RectTransform InstantiateTransform = null;
        
        #endregion
        
        
        #region Injects
        
        [Inject] VM.GenericMonoFactory Factory;

        #endregion
        

        #region UI Setup
        

        private List<PCQuestConditionInstance> _QuestObjectives = null;
        public List<PCQuestConditionInstance> QuestObjectives
        {
            get => _QuestObjectives;
            set
            {
                _QuestObjectives = value;
                RecreateQuestObjectives();
            }
        }

        
        /// <summary>
        /// The serialized template row is pooled itself, so the first new objective reuses it
        /// before the factory creates any copy.
        /// </summary>
        private void Awake()
        {
            if (ObjectToCreatePrefab.gameObject)
            {
                UnusedPool.Add(ObjectToCreatePrefab);
            }
        }
        

        private void RecreateQuestObjectives()
        {
            if (!ObjectToCreatePrefab)
            {
                return;
            }
            
            HideObjectsThatNoLongerExist();
            InstantiateObjects();
        }


        private void InstantiateObjects()
        {
            
            // A duplicate objective finds its own earlier entry, so its single row is just moved
            // to the later index instead of being created twice.
            for (var i = 0; i < QuestObjectives.Count; i++)
            {
                if (ModelToGameObjectDictionary.ContainsKey(QuestObjectives[i]))
                {
                    SetSiblingIndexAndRefreshViewModel(ModelToGameObjectDictionary[QuestObjectives[i]], i);
                    continue;
                }
                
                PCQuestConditionInstanceViewModel viewModelObject;

                if (UnusedPool.IsNullOrEmpty())
                {
                    viewModelObject = Factory.Create<PCQuestConditionInstanceViewModel>(ObjectToCreatePrefab,InstantiateTransform ? InstantiateTransform : transform);
                }
                else
                {
                    // Takes the first pooled row; SetSiblingIndexAndSetViewModel switches it back
                    // on.
                    viewModelObject =  UnusedPool.FirstOrDefault();
                    UnusedPool.Remove(viewModelObject);
                }
                
                SetSiblingIndexAndSetViewModel(viewModelObject, QuestObjectives[i], i);

                ModelToGameObjectDictionary.Add(QuestObjectives[i], viewModelObject);
            }
        }


        private static void SetSiblingIndexAndSetViewModel(PCQuestConditionInstanceViewModel viewModelObject, PCQuestConditionInstance model, int siblingIndex)
        {
            viewModelObject.Set(model);
            // Pooled rows are inactive, so each assignment switches the row back on.
            viewModelObject.gameObject.TrySetActive(true);
            viewModelObject.gameObject.transform.SetSiblingIndex(siblingIndex);
        }
        
        
        private static void SetSiblingIndexAndRefreshViewModel(PCQuestConditionInstanceViewModel viewModelObject, int siblingIndex)
        {
            viewModelObject.RefreshViewModel();
            viewModelObject.gameObject.transform.SetSiblingIndex(siblingIndex);
        }


        private void HideObjectsThatNoLongerExist()
        {
            // Keys are collected in a list and removed after the loop because a dictionary cannot
            // be changed while it is being enumerated.
            var removeList = new List<PCQuestConditionInstance>();
            foreach (var questObject in ModelToGameObjectDictionary)
            {
                var model = questObject.Key;
                if (QuestObjectives.Contains(model)) { continue; }
                
                UnusedPool.Add(questObject.Value);
                removeList.Add(questObject.Key);
                // Hidden rows keep their old view model until they are reused, when Set replaces
                // it.
                questObject.Value.gameObject.TrySetActive(false);
            }

            ClearDictionaryFromNotActiveElements(removeList);
        }
        
      
        private void ClearDictionaryFromNotActiveElements(List<PCQuestConditionInstance> removeList)
        {
            foreach (var item in removeList)
            {
                ModelToGameObjectDictionary.Remove(item);
            }
        }

        
        /// <summary>
        /// Maps each objective to its active row; pooled rows are never in it.
        /// </summary>
        Dictionary<PCQuestConditionInstance, PCQuestConditionInstanceViewModel> ModelToGameObjectDictionary = new Dictionary<PCQuestConditionInstance, PCQuestConditionInstanceViewModel>();
        List<PCQuestConditionInstanceViewModel> UnusedPool = new List<PCQuestConditionInstanceViewModel>();
        

        #endregion
    }
}
