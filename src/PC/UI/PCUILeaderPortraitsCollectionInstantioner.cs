/*
 * Keeps one leader portrait button per active tribe, ordered by tribe arrival tick, and animates
 * portraits away when their tribe leaves. Assigning ActiveTribes sorts the list and rebuilds. If
 * no tribe left, portraits are created or reordered at once and their positions recorded. If some
 * left, those portraits start a disappear animation and rebuilding waits: each one's
 * EventHideLeaderAnimationFinished calls MoveOtherLeadersBeforeDestroying, which slides the
 * remaining portraits into the freed slots, destroys flagged portraits, and recreates the list
 * once no destroy animation remains.
 */
using System.Collections.Generic;
using System.Linq;
using DG.Tweening;
using PC.Citizens;
using UnityEngine;
using UnityEngine.UI;
using VM;
using VM.UI;
using VM.MVVM;
using Zenject;

namespace PC.UI
{
    /// <summary>
    /// Instantiate leader portraits with current active tribes.
    /// </summary>
    public class PCUILeaderPortraitsCollectionInstantioner : MonoBehaviour
    {
        [SerializeField] private PCUIHUDTribeLeaderButton TribeLeaderObject = null;
        [SerializeField] private RectTransform InstantiateTransform = null;
        [SerializeField] private VMToggleGroup LeaderToggleGroup = null;
        [SerializeField] private VMToggleGroup EventWindowToggleGroup = null;
        [SerializeField] private VMToggleGroup TribeEmblemToggleGroup = null;
        [Inject] VM.GenericMonoFactory Factory;
        
        private List<PCCitizenTribe> _ActiveTribes = null;
        /// <summary>
        /// MoveOtherLeadersBeforeDestroying sets this when it starts a slide, and
        /// DestroyInactivePortraits resets it. If it is still false after the loop, destruction
        /// happens straight away.
        /// </summary>
        private bool AnySlideAnimationAcitve;
        public List<PCCitizenTribe> ActiveTribes
        {
            get => _ActiveTribes;
            set
            {
                _ActiveTribes = value;
                RecreateLeaderList();
            }
        }

        /// <summary>
        /// Rebuild a tribe portraits list with current active tribes. Hide leader portraits that tribe is no longer exist.
        /// </summary>
        private void RecreateLeaderList()
        {
            if (!TribeLeaderObject)
            {
                return;
            }

            if (!ActiveTribes.IsNullOrEmpty())
            {
                // Sorts the caller's list in place by ascending arrival tick, so the earliest
                // tribe gets sibling index 0.
                ActiveTribes.Sort((tribe1, tribe2) => tribe1.TribeCitizensManager.ArriveTick.CompareTo(tribe2.TribeCitizensManager.ArriveTick));
            }

            DestroyLeaderObjectsThatTribesNoLongerExist(out var anyTribesDestroyed);
            
            // Portraits are created and positions recorded only when nothing is leaving. Otherwise
            // HandleLeaderObjectDestroyed does the creation after the disappear animations end,
            // and PositionInCollection keeps the positions from the last full rebuild.
            if (!anyTribesDestroyed) {
                InstantiateTribeLeadersCollectionWithCurrentActiveTribes();
                PositionInCollection = new List<Vector2>();
                foreach (var tribe in ActiveTribes)
                {
                     // Records each portrait's local x and y, kept sorted by x, so the position of
                     // slot n is available later as a slide target.
                     var pos = ActiveTribesToLeaderPortraitsObjects[tribe].transform.localPosition;
                     PositionInCollection.Add(new Vector2(pos.x, pos.y));
                     PositionInCollection.Sort((v1, v2) => v1.x.CompareTo(v2.x));
                }
                
               
            }
        }


        private void MoveOtherLeadersBeforeDestroying(PCUIHUDTribeLeaderButton hiddenLeaderPortrait)
        {
            // A portrait not marked by DestroyLeaderObjectsThatTribesNoLongerExist triggers no
            // slides; flagged portraits are simply destroyed.
            if (!hiddenLeaderPortrait.IsPortraitDuringDestroyAnimation)
            {
                DestroyInactivePortraits();
                return;
            }
            
            if (ActiveTribesToLeaderPortraitsObjects[hiddenLeaderPortrait.TribeViewModel.Tribe].transform.GetSiblingIndex() < 0)
            {
                DestroyInactivePortraits();
                return;
            }
            
            bool isDestroyWith1Portrait = false;
            foreach (var leaderPortraitObject in ActiveTribesToLeaderPortraitsObjects)
            {
                if (leaderPortraitObject.Value == hiddenLeaderPortrait) { continue; }
                
                var siblingIndex = leaderPortraitObject.Value.transform.GetSiblingIndex();
                var newIndex = GetNewIndexAfterPortraitsDestruction(siblingIndex);
                
                // Portraits with no flagged portrait ahead of them keep their index and do not
                // move.
                if (newIndex == siblingIndex) { continue; }
                
                var target = new Vector3();
                // Prefers the recorded position for the new slot. If fewer positions were
                // recorded, it uses the current local position of the sibling at that index.
                if (PositionInCollection.Count > newIndex)
                {
                    target = PositionInCollection[newIndex];
                }
                else
                {
                    target = leaderPortraitObject.Value.transform.parent.GetChild(newIndex).localPosition;
                }

                var awakeTween = leaderPortraitObject.Value.TribeLeaderPortraitAnimations.SlideAfterBanishAnimation(target);
                // Only the first slide tween gets the completion callback, so flagged portraits
                // are destroyed once, when that tween ends, rather than once per slide.
                if (!isDestroyWith1Portrait)
                {
                    awakeTween.OnComplete(DestroyInactivePortraits);
                    isDestroyWith1Portrait = true;
                }

                AnySlideAnimationAcitve = true;
                
            }
            if (!AnySlideAnimationAcitve) {DestroyInactivePortraits();}
        }

        /// <summary>
        /// Counts the flagged portraits whose sibling index is below this one and subtracts them.
        /// Example: with portraits at 0, 1, 2 and 3 and the one at 1 flagged, index 3 becomes 2,
        /// index 2 becomes 1 and index 0 stays 0.
        /// </summary>
        private int GetNewIndexAfterPortraitsDestruction(int portraitIndex)
        {
            int destroyedTotal = 0;
            foreach (var leaderPortrait in ActiveTribesToLeaderPortraitsObjects)
            {
                if (leaderPortrait.Value.transform.GetSiblingIndex() < portraitIndex && 
                    leaderPortrait.Value.IsPortraitWaitingForDestruction)
                {
                    destroyedTotal++;
                }
            }

            return portraitIndex - destroyedTotal;
        }
        

        private void DestroyInactivePortraits()
        {
            AnySlideAnimationAcitve = false;
            // ToArray takes a snapshot first because HandleLeaderObjectDestroyed removes entries
            // from the dictionary during the loop.
            foreach (var leaderPortraitObject in 
                     ActiveTribesToLeaderPortraitsObjects.Where(pair => pair.Value.IsPortraitWaitingForDestruction)
                         .Select(pair => pair.Value).ToArray())
            {
                HandleLeaderObjectDestroyed(leaderPortraitObject);
            }
        }
        
        public void HandleLeaderObjectDestroyed(PCUIHUDTribeLeaderButton leaderPortraitObject)
        {
            leaderPortraitObject.EventHideLeaderAnimationFinished -= MoveOtherLeadersBeforeDestroying;
            
            // DestroyImmediate makes the button compare equal to null right away under Unity's
            // overloaded equality, so ClearDictionaryFromNullElements can drop its entry in the
            // same call.
            DestroyImmediate(leaderPortraitObject.gameObject);
            
            ClearDictionaryFromNullElements();
            
            // Recreation waits while any portrait is still in its disappear animation; the last
            // portrait destroyed triggers the rebuild for the current tribes.
            if (ActiveTribesToLeaderPortraitsObjects.Any(l => 
                l.Value.IsPortraitDuringDestroyAnimation))
            {
                return;
            }
            
            InstantiateTribeLeadersCollectionWithCurrentActiveTribes();
        }
        

        private void InstantiateTribeLeadersCollectionWithCurrentActiveTribes()
        {
            for (var i = 0; i < ActiveTribes.Count; i++)
            {
                if (ActiveTribesToLeaderPortraitsObjects.ContainsKey(ActiveTribes[i]))
                {

                    var portraitVM = ActiveTribesToLeaderPortraitsObjects[ActiveTribes[i]];
                    // Removing before adding keeps exactly one subscription on a portrait that is
                    // reused across rebuilds.
                    portraitVM.EventHideLeaderAnimationFinished -= MoveOtherLeadersBeforeDestroying;
                    portraitVM.EventHideLeaderAnimationFinished += MoveOtherLeadersBeforeDestroying;
                    SetSiblingIndexAndRefreshViewModel(portraitVM, i);
                    continue;
                }
                
                var createdTribeVMObject = Factory.Create<PCUIHUDTribeLeaderButton>(TribeLeaderObject,InstantiateTransform ? InstantiateTransform : transform);
                createdTribeVMObject.name = ActiveTribes[i].GetName();
                var toggle = createdTribeVMObject.LeaderAvatarToggle;
                toggle.group = LeaderToggleGroup;
                LeaderToggleGroup.RegisterToggleForCustomEvents(toggle);
                toggle = createdTribeVMObject.LeaderAvatarToggleForEventWindow;
                toggle.group = EventWindowToggleGroup;
                EventWindowToggleGroup.RegisterToggleForCustomEvents(toggle);
                createdTribeVMObject.TribeWindowAvatarToggle.group = TribeEmblemToggleGroup;
                
                // Rebuilds the container's layout immediately instead of at the end of the frame.
                LayoutRebuilder.ForceRebuildLayoutImmediate(InstantiateTransform);
                createdTribeVMObject.EventHideLeaderAnimationFinished += MoveOtherLeadersBeforeDestroying;
                SetSiblingIndexAndSetViewModel(createdTribeVMObject, ActiveTribes[i], i);

                ActiveTribesToLeaderPortraitsObjects.Add(ActiveTribes[i], createdTribeVMObject);
            }
        }
        
        private static void SetSiblingIndexAndSetViewModel(PCUIHUDTribeLeaderButton tribeViewModelObject, PCCitizenTribe model, int siblingIndex)
        {
            tribeViewModelObject.TribeViewModel.Set(model);
            tribeViewModelObject.gameObject.transform.SetSiblingIndex(siblingIndex);
        }
        
        private static void SetSiblingIndexAndRefreshViewModel(PCUIHUDTribeLeaderButton tribeViewModelObject, int siblingIndex)
        {
            var go = tribeViewModelObject.gameObject;
            tribeViewModelObject.TribeViewModel.RefreshViewModel();
            go.transform.SetSiblingIndex(siblingIndex);
        }

        /// <summary>
        /// Hide leader portraits that tribe is no longer exist.
        /// </summary>
        private void DestroyLeaderObjectsThatTribesNoLongerExist(out bool anyTribesDestroyed)
        {
            // Flagged portraits stay in the dictionary until HandleLeaderObjectDestroyed removes
            // them; the out value tells RecreateLeaderList to defer creation.
            anyTribesDestroyed = false;
            foreach (var leaderTribes in ActiveTribesToLeaderPortraitsObjects)
            {
                var tribe = leaderTribes.Key;
                if (ActiveTribes.Contains(tribe)) { continue; }

                leaderTribes.Value.TribeViewModel.EventStartDisappearPortraitAnimation?.Invoke();
                leaderTribes.Value.IsPortraitDuringDestroyAnimation = true;
                anyTribesDestroyed = true;
            }
        }
        
        public void ClearDictionaryFromNullElements()
        {
            foreach (var item in ActiveTribesToLeaderPortraitsObjects
                .Where(pair => pair.Value == null)
                .Select(pair => pair.Key).ToArray())
            {
                ActiveTribesToLeaderPortraitsObjects.Remove(item);
            }
        }
        
        Dictionary<PCCitizenTribe, PCUIHUDTribeLeaderButton> ActiveTribesToLeaderPortraitsObjects = new Dictionary<PCCitizenTribe, PCUIHUDTribeLeaderButton>();
        /// <summary>
        /// Local positions from the last rebuild with no departures, sorted by x; index n is the
        /// slot a portrait slides to.
        /// </summary>
        List<Vector2> PositionInCollection = new List<Vector2>();
    }
}
