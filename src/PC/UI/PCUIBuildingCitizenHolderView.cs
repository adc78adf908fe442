/*
 * Manages a pooled row of citizen slot buttons for a building panel: Setup sizes and locks the
 * pool, SetCitizens fills it, and slot events feed back into the lock, sort and hover logic. Slots
 * is the master list, and SetSlot rebuilds UnlockedSlots, WaitingSlots and UsedSlots from each
 * slot's State. SortSlots reorders both the hierarchy and the lists so that unlocked slots come
 * before locked ones. Hover and lock actions work on a contiguous range computed from that order,
 * so the sort must have run before a range is read. Each per-slot subscription adds a cleanup to
 * EventClearCallbacks, which Clear and ClearCallbacks run.
 */
using PC.Buildings;
using PC.Citizens;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

namespace PC.UI
{
    public class PCUIBuildingCitizenHolderView : PCUIView
    {
        /// <summary>
        /// Pool of every slot button created so far; it only grows, and Setup reuses its first
        /// entries and hands the rest to Deactivate.
        /// </summary>
        public List<PCUICitizenButton> Slots = new List<PCUICitizenButton>();
        protected List<PCUICitizenButton> UsedSlots = new List<PCUICitizenButton>();
        /// <summary>
        /// Holds every slot that is not locked, including those also listed in WaitingSlots and
        /// UsedSlots, so after sorting its Count is the number of leading unlocked slots in Slots.
        /// </summary>
        protected List<PCUICitizenButton> UnlockedSlots = new List<PCUICitizenButton>();
        protected List<PCUICitizenButton> WaitingSlots = new List<PCUICitizenButton>();
        /// <summary>
        /// Slots listed here are skipped by state tracking, sorting and lock ranges, and
        /// OrderByIndexExceptUnlockedSlots keeps them at the front of Slots and UnlockedSlots.
        /// </summary>
        protected List<PCUICitizenButton> UnsortedSlots = new List<PCUICitizenButton>();

        [SerializeField]
        public RectTransform Root;

        [SerializeField]
        protected GridLayoutGroup Grid;

        [SerializeField]
        public PCUICitizenButton SlotButton;
        /// <summary>
        /// Slot under the pointer; Refresh uses it to replay the hover after a lock change.
        /// </summary>
        public PCUICitizenButton CurrentMainHoveredSlot;

        [SerializeField]
        public TMPro.TextMeshProUGUI MaxCitizensCount;

        /// <summary>
        /// Slots highlighted for the current hover, which is also the range that a lock or unlock
        /// click applies to.
        /// </summary>
        public List<PCUICitizenButton> CurrentHoveredSlots;

        /// <summary>
        /// Raised once per slot changed by SetLockSlotRange; PCUIDepositGroupWorkforceView
        /// subscribes to it.
        /// </summary>
        protected event Action EventLockSlot;

        protected event Action EventUnlockSlot;

        /// <summary>
        /// Clears the previous state first, then runs eventSubscription, so any callbacks it
        /// registers on EventClearCallbacks survive this call's own Clear. The first totalSlots
        /// pooled buttons are reused or cloned from SlotButton under root or Root, and the first
        /// unlockedSlots of them start unlocked: with totalSlots 5 and unlockedSlots 2, indices 0
        /// and 1 are unlocked and indices 2 to 4 are locked.
        /// </summary>
        public void Setup(int totalSlots, int unlockedSlots, Action eventSubscription, string headerTitle, bool isInteractable = true, RectTransform root = null)
        {
            // The template is active only while this loop may clone it, and it is switched off at
            // the end so it never shows as a slot itself.
            SlotButton.gameObject.SetActive(true);

            Clear();

            int i = 0;
            eventSubscription?.Invoke();

            while (i < totalSlots) {
                PCUICitizenButton slot;

                if (i >= Slots.Count) {
                    slot = Factory.Create(SlotButton, root ? root : Root);
                    Slots.Add(slot);
                } else {
                    slot = Slots[i];
                }

                slot.ShowLockedSlotIconForNonInteractable = CanShowLockedSlotIconForNonInteractableSlot();
                slot.TooltipActive = CanShowCitizenButtonTooltip();
                slot.Initialize(false);
                // Lock depends on position alone: index i is locked once it reaches unlockedSlots.
                slot.SetInitialLock(unlockedSlots <= i);

                // Non-interactable views subscribe to no slot events, so their lock, unlock and
                // hover handlers never fire.
                if (isInteractable) {
                    TurnOnEvents(slot);
                }

                slot.SetInteractable(isInteractable);
                slot.gameObject.SetActive(true);

                // Each slot adds its own cleanup. When ClearCallbacks invokes the combined
                // delegate, every handler still runs, because the invocation list is fixed at call
                // time, and the null assignment leaves nothing behind for the next Setup.
                EventClearCallbacks += delegate {
                    CurrentMainHoveredSlot = null;

                    TurnOffEvents(slot);
                    EventClearCallbacks = null;
                };
                ++i;
            }

            // Hands the pool and the number of slots used this time, i, to Deactivate.
            Deactivate(Slots, i);
            SortSlots();

            if (MaxCitizensCount) {
                MaxCitizensCount.SetText(totalSlots.ToString());
            }

            SlotButton.gameObject.SetActive(false);
            return;
        }

        public virtual bool CanShowLockedSlotIconForNonInteractableSlot()
        {
            return false;
        }

        public virtual bool CanShowCitizenButtonTooltip()
        {
            return true;
        }

        /// <summary>
        /// Removing first means a slot reused across Setup calls never carries two copies of a
        /// handler.
        /// </summary>
        protected void TurnOnEvents(PCUICitizenButton slot)
        {
            TurnOffEvents(slot);

            slot.EventSlotLocked += SlotLock;
            slot.EventSlotUnlocked += SlotUnlock;
            slot.EventSlotStateChanged += SetSlot;
            slot.EventSlotHovered += OnEventSlotHover;
            slot.EventSlotHoverEnded += OnEventSlotHoverEnded;
        }

        protected void TurnOffEvents(PCUICitizenButton slot)
        {
            slot.EventSlotLocked -= SlotLock;
            slot.EventSlotUnlocked -= SlotUnlock;
            slot.EventSlotStateChanged -= SetSlot;
            slot.EventSlotHovered -= OnEventSlotHover;
            slot.EventSlotHoverEnded -= OnEventSlotHoverEnded;
        }

        /// <summary>
        /// Rebuilds the three state lists from scratch by passing every slot through SetSlot, which
        /// re-sorts after each one.
        /// </summary>
        protected void SetSlots()
        {
            UnlockedSlots.Clear();
            WaitingSlots.Clear();
            UsedSlots.Clear();

            Slots.ForEach(SetSlot);
        }

        /// <summary>
        /// Also serves as the EventSlotStateChanged handler. Adds the slot to Slots if it is
        /// absent, then files it by State: Used and Waiting slots also go into UnlockedSlots, and
        /// slots in other states go into no list. Entries are only ever added here, so a slot whose
        /// state changed keeps its earlier entries until SetSlots clears the lists.
        /// </summary>
        protected void SetSlot(PCUICitizenButton slot)
        {
            if (UnsortedSlots.Contains(slot)) {
                return;
            }

            if (!Slots.Contains(slot)) {
                Slots.Add(slot);
            }

            if (slot.State == PCUICitizenButton.SlotState.Unlocked && !UnlockedSlots.Contains(slot)) {
                UnlockedSlots.Add(slot);
            }
            if (slot.State == PCUICitizenButton.SlotState.Used && !UsedSlots.Contains(slot)) {
                UsedSlots.Add(slot);
                UnlockedSlots.Add(slot);
            }
            if (slot.State == PCUICitizenButton.SlotState.Waiting && !WaitingSlots.Contains(slot)) {
                WaitingSlots.Add(slot);
                UnlockedSlots.Add(slot);
            }

            SortSlots();
        }

        /// <summary>
        /// Each call moves a group to the front of the hierarchy, so the group moved last ends up
        /// first. The final order is used, then waiting, then other unlocked slots, then locked
        /// ones, with each group reversed. UnlockedSlots already holds the used and waiting slots,
        /// so they are moved twice. Afterwards the lists are reordered to match the new sibling
        /// indices.
        /// </summary>
        public virtual void SortSlots()
        {
            SetSlotsAsFirstSibling(UnlockedSlots);
            SetSlotsAsFirstSibling(WaitingSlots);
            SetSlotsAsFirstSibling(UsedSlots);

            Slots = OrderByIndexExceptUnlockedSlots(Slots);
            UnlockedSlots = OrderByIndexExceptUnlockedSlots(UnlockedSlots);
        }

        protected void SetSlotsAsFirstSibling(IEnumerable<PCUICitizenButton> slots)
        {
            foreach (PCUICitizenButton slot in slots.Except(UnsortedSlots)) {
                slot.transform.SetAsFirstSibling();
            }
        }

        /// <summary>
        /// Drops UnsortedSlots, orders the rest by hierarchy position and returns a new list:
        /// UnsortedSlots followed by that ordered run.
        /// </summary>
        protected List<PCUICitizenButton> OrderByIndexExceptUnlockedSlots(IEnumerable<PCUICitizenButton> slots)
        {
            IOrderedEnumerable<PCUICitizenButton> orderedSlots = slots.Except(UnsortedSlots).OrderBy(slot => slot.transform.GetSiblingIndex());
            return UnsortedSlots.Concat(orderedSlots).ToList();
        }

        public void ForceDeactivate(List<PCUICitizenButton> slots, int index)
        {
            Deactivate(slots, index);
        }

        /// <summary>
        /// Records the main slot, recomputes the range and lights every slot in it.
        /// </summary>
        protected void OnEventSlotHover(PCUICitizenButton hoveredSlot)
        {
            CurrentMainHoveredSlot = hoveredSlot;
            SetCurrentHoveredSlots(hoveredSlot);
            CurrentHoveredSlots.ForEach(slot => slot.ShowHoverVisual(true));
        }

        /// <summary>
        /// For a locked slot, the range runs from the first locked position in Slots up to the
        /// hovered slot: with 6 slots, 2 unlocked and the hover at index 4, maxCount is 4 + 1 - 2 =
        /// 3, so indices 2, 3 and 4 are taken. For an unlocked slot, it runs from that slot to the
        /// end of UnlockedSlots: hovering B in [A, B, C] gives B and C. Both cases rely on
        /// SortSlots having put unlocked slots first.
        /// </summary>
        private void SetCurrentHoveredSlots(PCUICitizenButton hoveredSlot)
        {
            CurrentHoveredSlots.Clear();

            if (hoveredSlot.IsLocked()) {
                int maxCount = Slots.IndexOf(hoveredSlot) + 1 - UnlockedSlots.Count;
                maxCount = GetPossibleSlotsCountToUnlock(maxCount);

                foreach (PCUICitizenButton slot in Slots.Skip(UnlockedSlots.Count).Take(maxCount)) {
                    if (UnsortedSlots.Contains(slot) || !slot.IsLocked()) {
                        continue;
                    }
                    CurrentHoveredSlots.Add(slot);
                }
            } else {
                int hoveredSlotIndex = UnlockedSlots.IndexOf(hoveredSlot);
                foreach (PCUICitizenButton slot in UnlockedSlots.Skip(hoveredSlotIndex)) {
                    if (UnsortedSlots.Contains(slot)) {
                        continue;
                    }
                    CurrentHoveredSlots.Add(slot);
                }
            }
        }

        /// <summary>
        /// Hook that lets subclasses cap how many locked slots one hover or unlock may cover; the
        /// base keeps the full count.
        /// </summary>
        protected virtual int GetPossibleSlotsCountToUnlock(int maxCount)
        {
            return maxCount;
        }

        /// <summary>
        /// A null slot leaves CurrentMainHoveredSlot and the highlights as they are; Clear calls it
        /// that way and then empties CurrentHoveredSlots itself.
        /// </summary>
        protected void OnEventSlotHoverEnded(PCUICitizenButton hoveredSlot)
        {
            if (CurrentMainHoveredSlot == hoveredSlot) {
                CurrentMainHoveredSlot = null;
            }

            if (hoveredSlot == null) {
                return;
            }

            foreach (PCUICitizenButton slotButton in CurrentHoveredSlots) {
                slotButton.ShowHoverVisual(false);
            }
            CurrentHoveredSlots.Clear();
        }

        /// <summary>
        /// Recomputes the range from the clicked slot instead of reusing the last hover, applies
        /// it, then calls Refresh to redraw the hover for the new lock state.
        /// </summary>
        protected void SlotUnlock(PCUICitizenButton slot)
        {
            SetCurrentHoveredSlots(slot);
            SetLockSlotRange(CurrentHoveredSlots, false);
            Refresh();
        }

        protected void SlotLock(PCUICitizenButton slot)
        {
            SetCurrentHoveredSlots(slot);
            SetLockSlotRange(CurrentHoveredSlots, true);
            Refresh();
        }

        /// <summary>
        /// Counts the slots actually changed, raises the matching event once per changed slot and
        /// reports the count to OnSlotsLocked; unlocking 3 slots raises EventUnlockSlot 3 times.
        /// </summary>
        private void SetLockSlotRange(List<PCUICitizenButton> slots, bool isLocked)
        {
            int count = 0;
            foreach (var slot in slots) {
                if (UnsortedSlots.Contains(slot)) {
                    continue;
                }
                slot.SetLock(isLocked);
                ++count;
            }

            for (int i = 0; i < count; i++) {
                if (isLocked) {
                    EventLockSlot?.Invoke();
                } else {
                    EventUnlockSlot?.Invoke();
                }
            }

            OnSlotsLocked(count, isLocked);
        }

        public void FillWithWorkers()
        {
            // A copy of Slots with every unlocked slot removed, leaving only the locked ones to
            // unlock.
            List<PCUICitizenButton> removedElements = new List<PCUICitizenButton>();
            removedElements.AddRange(Slots);
            removedElements.RemoveAll(element => UnlockedSlots.Contains(element));
            SetLockSlotRange(removedElements, false);
        }

        public void ClearWorkers()
        {
            // Locks every slot that is not locked, including used and waiting ones.
            SetLockSlotRange(UnlockedSlots, true);
        }

        protected virtual void OnSlotsLocked(int count, bool locked)
        {
        }

        private List<PCUICitizenButton> GetNextSlots(PCUICitizenButton slot)
        {
            List<PCUICitizenButton> retVal = new List<PCUICitizenButton>();
            int slotIndex;

            if (UnlockedSlots.Contains(slot)) {
                slotIndex = UnlockedSlots.IndexOf(slot);
                for (int i = UnlockedSlots.Count - 1; i >= slotIndex; i--) {
                    if (UnlockedSlots[i].gameObject.activeSelf) {
                        retVal.Add(UnlockedSlots[i]);
                    }
                }
            } else {
                slotIndex = Slots.IndexOf(slot);
                for (int i = UnlockedSlots.Count; i <= slotIndex; i++) {
                    if (Slots[i].gameObject.activeSelf) {
                        retVal.Add(Slots[i]);
                    }
                }
            }
            return retVal;
        }

        /// <summary>
        /// Nulling the event after invoking it means each registered cleanup runs once.
        /// </summary>
        public void ClearCallbacks()
        {
            EventClearCallbacks?.Invoke();
            EventClearCallbacks = null;
        }

        /// <summary>
        /// Resets hover state and every list except Slots, which keeps the pooled buttons for
        /// reuse, then runs the view-level and per-slot cleanups.
        /// </summary>
        public void Clear()
        {
            OnEventSlotHoverEnded(null);
            UsedSlots.Clear();
            UnlockedSlots.Clear();
            WaitingSlots.Clear();
            CurrentHoveredSlots.Clear();
            UnsortedSlots.Clear();

            ClearCallbacks();

            if (Slots == null) {
                return;
            }

            foreach (var s in Slots) {
                s.ClearCallbacks();
            }
        }

        public virtual void Refresh(PCCitizenWorkforce a)
        {
        }

        /// <summary>
        /// Acts only when the main hovered slot lies inside the highlighted range; ending and
        /// restarting the hover recomputes that range after the locks changed.
        /// </summary>
        public virtual void Refresh(PCCitizen a = null)
        {
            if (CurrentMainHoveredSlot != null && CurrentHoveredSlots.Contains(CurrentMainHoveredSlot)) {
                PCUICitizenButton slot = CurrentMainHoveredSlot;
                OnEventSlotHoverEnded(slot);
                OnEventSlotHover(slot);
            }
        }

        /// <summary>
        /// Citizens are given to slots in order, and any slots past them get null, so the citizen
        /// count must not exceed Slots.Count. IsOnPlace is passed to each slot as a predicate, and
        /// SetSlots then refiles every slot by its new state.
        /// </summary>
        public virtual void SetCitizens(IEnumerable<PCCitizen> citizens, PCBuildingInstance buildingInstance = null, PCCitizenSkill requiredSkill = null)
        {
            int i = 0;
            foreach (PCCitizen citizen in citizens) {
                Slots[i].SetCitizen(citizen, buildingInstance, IsOnPlace, requiredSkill);
                ++i;
            }
            for (; i < Slots.Count; i++) {
                Slots[i].SetCitizen(null, buildingInstance, IsOnPlace, requiredSkill);
            }

            SetSlots();
        }

        /// <summary>
        /// Hook passed to each slot; the base treats every citizen as on place.
        /// </summary>
        protected virtual bool IsOnPlace(PCCitizen citizen)
        {
            return true;
        }

        protected virtual bool IsIncoming(PCCitizen citizen)
        {
            return false;
        }
    }
}
