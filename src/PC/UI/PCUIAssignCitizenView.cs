/*
 * Exposes four buttons that raise add, remove, add-all and remove-all events, and shows working,
 * incoming and slot counts. Setup rebinds the button listeners and hides the object when there are
 * no slots; Refresh writes the counts and enables buttons from them. Subscribers are dropped only
 * through ClearAddRemoveCallbacks.
 */
using System;
using PC.Citizens;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace PC.UI
{
    [Obsolete]
    public class PCUIAssignCitizenView : PCUIView
    {
        [SerializeField] private Button AddCitizenButton = default;
        [SerializeField] private Button RemoveCitizenButton = default;
        [SerializeField] private Button AddAllCitizenButton = default;
        [SerializeField] private Button RemoveAllCitizenButton = default;
        [SerializeField] private TextMeshProUGUI ValueText = default;
        [SerializeField] private TextMeshProUGUI ValueWithIncomingText = default;
        public event Action AddCitizen;
        public event Action RemoveCitizen;
        public event Action AddAllCitizen;
        public event Action RemoveAllCitizen;
        
        public Action CleanCallbacksAction;

        public void Setup(int slots)
        {
            SetEvents();
            
            if (slots <= 0)
            {
                gameObject.SetActive(false);
                return;
            }

            gameObject.SetActive(true);
        }

        public void SetEvents()
        {
            // Removing first keeps repeated Setup calls from stacking duplicate handlers;
            // RemoveAllListeners leaves inspector-assigned persistent listeners in place.
            ClearButtonListeners();
            AddCitizenButton.onClick.AddListener(OnAddCitizen);
            RemoveCitizenButton.onClick.AddListener(OnRemoveCitizen);
            AddAllCitizenButton.onClick.AddListener(OnAddAllCitizen);
            RemoveAllCitizenButton.onClick.AddListener(OnRemoveAllCitizen);
        }
        
        public void ClearAddRemoveCallbacks()
        {
            // Setting the events to null from inside the class drops every subscriber at once.
            AddCitizen = null;
            RemoveCitizen = null;
            AddAllCitizen = null;
            RemoveAllCitizen = null;
        }

        private void OnAddCitizen()
        {
            AddCitizen?.Invoke();
        }
        
        private void OnAddAllCitizen()
        {
            AddAllCitizen?.Invoke();
        }

        private void OnRemoveCitizen()
        {
            RemoveCitizen?.Invoke();
        }
        
        private void OnRemoveAllCitizen()
        {
            RemoveAllCitizen?.Invoke();
        }

        private void ClearButtonListeners()
        {
            AddCitizenButton.onClick.RemoveAllListeners();
            RemoveCitizenButton.onClick.RemoveAllListeners();
            AddAllCitizenButton.onClick.RemoveAllListeners();
            RemoveAllCitizenButton.onClick.RemoveAllListeners();
        }

        public void Refresh(PCCitizenWorkforce workforce)
        {
            var incomingCount = workforce.GetIncomingWorkforceCount();
            var workingCount = workforce.GetWorkingWorkforceCount();
            var existingSlotsCount = workforce.GetWorkforceSlots();
            // Example: 2 working, 1 incoming and 4 slots show "2/4" and "(3)"; add buttons stay
            // enabled since 4 > 3, remove buttons since 3 > 0. With no incoming workers the second
            // text is empty.
            ValueText.text = $"{workingCount.ToString()}/{existingSlotsCount}";
            
            ValueWithIncomingText.text = incomingCount > 0 
                ? $"({(incomingCount + workingCount).ToString()})" 
                : "";
            
            // Incoming workers count as occupying slots, so adding stops when working plus
            // incoming reach the slot count.
            AddCitizenButton.interactable = existingSlotsCount > workingCount + incomingCount;
            AddAllCitizenButton.interactable = existingSlotsCount > workingCount + incomingCount;
            
            // Removal is allowed while any worker is working or incoming.
            RemoveCitizenButton.interactable = workingCount + incomingCount > 0;
            RemoveAllCitizenButton.interactable = workingCount + incomingCount > 0;
        }
    }
    
    public class WorkforceViewEvents
    {
        public UnityEngine.Events.UnityAction AddWorkforce;
        public UnityEngine.Events.UnityAction RemoveWorkforce;
    }
}
