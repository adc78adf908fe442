/*
 * Shows a tribe's current leader name and title, or a "No leader" placeholder, in a label, and
 * keeps a change-leader button that is set non-interactable on every refresh. Set first removes
 * the handler from the tribe shown before, then refreshes with the new tribe and subscribes to its
 * leader-changed event, so later leader changes redraw the label through OnLeaderChanged. Refresh
 * calls made from the handlers leave the callback flag false and so add no further subscriptions.
 */
using DG.Tweening;
using I2.Loc;
using Newtonsoft.Json.Linq;
using PC;
using PC.Citizens;
using Sirenix.OdinInspector;
using Sirenix.Serialization;
using TMPro;
using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.UI;
using Zenject;
using PC.Citizens.Needs;
using VM.MVVM;

namespace PC.UI
{
    public class PCUITribeViewLeaderInfoWindow : PCUIView, IView<PCCitizenTribeViewModel>
    {
        [SerializeField] PCUIBasicLabel BasicInfo;
        [SerializeField] PCUIBasicButton ChangeLeaderButton;

        [SerializeField] PCCitizenTribe Tribe;

        public void Initialize()
        {
            ChangeLeaderButton.SetText("Change Leader");
            ChangeLeaderButton.Initialize();
        }

        public void Refresh(PCCitizenTribe tribe, bool withCallbacks = false)
        {
            Tribe = tribe;
            PCCitizenLeader leader = Tribe.TribeLeader;
            if (leader)
            {
	            BasicInfo.Set(leader.Name, leader.Title);
	            BasicInfo.SetIcon(null);
            }
            else
            {
                BasicInfo.Set("No leader", "");
				BasicInfo.SetIcon(null);
            }

            ChangeLeaderButton.SetInteractable(false);
            if (withCallbacks)
            {
                Tribe.TribeLeaderManager.EventTribeLeaderChanged += OnLeaderChanged;
            }
        }

        public void Set(PCCitizenTribeViewModel viewModel)
        {
            // Must run before Refresh replaces Tribe, since it unsubscribes from whichever tribe
            // is stored at that moment.
            RemoveSubscriptions();
            Refresh(viewModel.Tribe, true);
        }

        void OnChangeLeaderButton(PCUIBasicButton a)
        {
            if (Tribe)
            {
                PCCitizenTribeLeaderManager leaderManager = Tribe.TribeLeaderManager;
                // Proposes a random entry from the pool returned for false, and redraws the label
                // only if the manager accepts the change.
                if (leaderManager.TryChangeTribeLeader(leaderManager.GetLeadersPool(false).GetRandomElement()))
                    Refresh(Tribe);
            }
        }


        void OnLeaderChanged(PCCitizenLeader newLeader)
        {
            Refresh(Tribe);
        }

        public void RemoveSubscriptions()
        {
            if (Tribe)
                Tribe.TribeLeaderManager.EventTribeLeaderChanged -= OnLeaderChanged;
        }
    }

}
