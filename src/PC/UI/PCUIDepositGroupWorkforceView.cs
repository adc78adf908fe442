/*
 * Binds a citizen slot row to a deposit group's worker counts: the group's total slots set the row
 * length, and its current workers set how many slots lead unlocked, for example 3 of 5. Setup
 * subscribes to the group's count events so that any change calls Refresh, which clears the old
 * callbacks and rebuilds the row.
 */
using PC.Buildings;
using PC.Extensions;
using System;

namespace PC.UI
{
    public class PCUIDepositGroupWorkforceView : PCUIBuildingCitizenHolderView
    {
        private IDepositGroup DepositGroup;

        /// <summary>
        /// A null group reuses the stored one. A group with no slots hides the view but still sets
        /// up a zero-slot row.
        /// </summary>
        public bool Setup(IDepositGroup group)
        {
            if (group != null) {
                DepositGroup = group;
            }
            if(DepositGroup == null || DepositGroup.TotalSlotsCount <= 0) {
                Hide();
            } else {
                Show();
            }
            if (DepositGroup != null) {
                // Passed to the base Setup, which runs it after its own Clear, so the cleanup
                // added here is not wiped by that same call.
                Action action = delegate {
                    DepositGroup.EventWorkersCountChanged -= Refresh;
                    DepositGroup.EventWorkersCountChanged += Refresh;

                    DepositGroup.EventCurrentWorkersCountChanged -= Refresh;
                    DepositGroup.EventCurrentWorkersCountChanged += Refresh;

                    EventLockSlot -= LockOneSlot;
                    EventLockSlot += LockOneSlot;

                    EventUnlockSlot -= UnlockOneSlot;
                    EventUnlockSlot += UnlockOneSlot;

                    // Copying the group into a local means the cleanup unsubscribes from the group
                    // it subscribed to, even if DepositGroup is later replaced.
                    IDepositGroup tmp = DepositGroup;
                    EventClearCallbacks += delegate {
                        EventLockSlot -= LockOneSlot;
                        EventUnlockSlot -= UnlockOneSlot;

                        tmp.EventWorkersCountChanged -= Refresh;
                        tmp.EventCurrentWorkersCountChanged -= Refresh;
                    };
                };

                Setup(DepositGroup.TotalSlotsCount, DepositGroup.CurrentWorkersCount, action, LocalizationStaticKeys.BUILDINGPANEL_Building_SlotTypeWorkers.GetTranslationFromId());
            }

            return true;
        }

        public override bool CanShowLockedSlotIconForNonInteractableSlot()
        {
            return true;
        }

        private void LockOneSlot()
        {
        }

        private void UnlockOneSlot()
        {
        }

        public void Refresh(IDepositGroup group)
        {
            if (group != null) {
                DepositGroup = group;
            }
            if (gameObject.activeInHierarchy) {
                ClearCallbacks();
                Setup(DepositGroup);
            }
        }
    }
}
