/*
 * Keeps a background rect's left edge at the leftmost locked tech-tree vertical category. The
 * first LateUpdate, after layout has placed the children, caches each category's x position and
 * subscribes to its view-model changes. It then snaps the background into place. Each later change
 * recomputes the edge and hands it to the animation script when one is assigned. With no locked
 * category, the background is hidden.
 */
using System.Collections.Generic;
using System.Linq;
using ModestTree;
using PC.ViewModels;
using UnityEngine;

namespace PC.UI
{
    public class PCUILockedCategoriesBackgroundPositioner : MonoBehaviour
    {
        [SerializeField] 
        private Transform VerticalCategoryContainer;
        [SerializeField] 
        private RectTransform VerticalCategoriesAdditionalContainer;
        [SerializeField] 
        private RectTransform BackgroundObjectToPosition;
        [SerializeField] 
        private float AdditionalLeftOffset;
        [SerializeField] 
        private PCUIDOTweenSmoothAnchorTransition AnimationScript;
        
        /// <summary>
        /// Each entry pairs a category's x anchor with its view model. Positions are captured once
        /// and not refreshed afterwards.
        /// </summary>
        private List<(float, PCTechTreeVerticalCategoryViewModel)> CategoriesAnchorToLockedStateList =
            new List<(float, PCTechTreeVerticalCategoryViewModel)>();

        private bool IsInitialized;

        private void LateUpdate()
        {
            // Initialization runs only once, and waits until a container is assigned.
            if (IsInitialized) return;
            if (!VerticalCategoryContainer) return;
            if (CategoriesAnchorToLockedStateList.IsEmpty())
            {
                foreach (Transform child in VerticalCategoryContainer)
                {
                    var rectTransform = child.GetComponent<RectTransform>();
                    var vm = rectTransform.GetComponent<PCTechTreeVerticalCategoryViewModel>();

                    if (rectTransform && vm)
                    {
                        // For example, a localPosition.x of 200, an offset of 10 and an
                        // offsetMin.x of 30 give an anchor of 240.
                        var anchoredValue = rectTransform.localPosition.x + AdditionalLeftOffset +
                                            (VerticalCategoriesAdditionalContainer
                                                ? VerticalCategoriesAdditionalContainer.offsetMin.x
                                                : 0);
                        
                        CategoriesAnchorToLockedStateList.Add((anchoredValue, vm));
                        vm.EventViewModelChanged -= RefreshSize;
                        vm.EventViewModelChanged += RefreshSize;
                    }
                }
            }
            
            GetMostLeftCategoryAndSetSize(true);
            IsInitialized = true;
        }

        private void RefreshSize()
        {
            GetMostLeftCategoryAndSetSize();
        }

        private void GetMostLeftCategoryAndSetSize(bool forceNoAnimation = false)
        {
            // Casting to float? makes Min return null for an empty sequence instead of throwing.
            var lowestAnchor = CategoriesAnchorToLockedStateList
                .Where(x => x.Item2.IsLocked).Min(y => (float?)y.Item1);
            
            if (!lowestAnchor.HasValue)
            {
                BackgroundObjectToPosition.gameObject.SetActive(false);
                return;
            }

            BackgroundObjectToPosition.gameObject.SetActive(true);

            // The first call snaps the offset directly; later calls only set the animation target.
            if (AnimationScript && !forceNoAnimation)
            {
                AnimationScript.ValueToSet = lowestAnchor.Value;
            }
            else
            {
                BackgroundObjectToPosition.offsetMin =
                    new Vector2(lowestAnchor.Value, BackgroundObjectToPosition.offsetMin.y);
            }
        }

        private void OnDestroy()
        {
            // Unsubscribing walks the current children rather than the cached list.
            foreach (Transform child in VerticalCategoryContainer)
            {
                var vm = child.GetComponent<PCTechTreeVerticalCategoryViewModel>();
                if (vm)
                    vm.EventViewModelChanged -= RefreshSize;
            }
        }
    }
}
