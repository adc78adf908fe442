using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using VM.MVVM;
using Zenject;

namespace PC.Citizens
{
    /// <summary>
    /// View model of one tribe: its leader and portrait state, handed to the tribe's views whenever
    /// it is set.
    /// </summary>
    public class PCCitizenTribeViewModel : MVVMGenericDefaultViewModel<PCCitizenTribe>
    {
        [SerializeField] private List<GameObject> LeaderAvatarSpecificObjects = new List<GameObject>();

        /// <summary>
        /// Plays the portrait's disappear animation; raised when the tribe leaves the HUD.
        /// </summary>
        public UnityEvent EventStartDisappearPortraitAnimation = new UnityEvent();

        [Inject] public PCCitizenLeadersCommentsManager LeadersCommentsManager { get; private set; }

        public PCCitizenTribe Tribe => Model;

        public PCCitizenLeader TribeLeader => Model ? Model.TribeLeader : null;

        public override void Set(PCCitizenTribe model)
        {
            base.Set(model);
            this.SetViews();
        }

        /// <summary>
        /// Reads the tribe again and shows its current values.
        /// </summary>
        public void RefreshViewModel()
        {
            Set();
        }

        /// <summary>
        /// Shows the objects that belong to the leader's avatar only while the tribe window is open.
        /// </summary>
        public void ToggleShowLeaderAvatarSpecificObjects(bool active)
        {
            foreach (var avatarObject in LeaderAvatarSpecificObjects)
            {
                if (avatarObject)
                {
                    avatarObject.SetActive(active);
                }
            }
        }
    }
}
