/*
 * Drives the approve/cancel workflow for moving citizens of each tribe between a base district and
 * a secondary district. Add-button clicks first record a pending move: the source cluster caches
 * it, and the paired tribe view models get TransferCount +1 on the receiving side and -1 on the
 * giving side. Each change raises OnTribesPretransferValueChanged, which shows the approve/cancel
 * buttons while any count is positive and hides them otherwise. ApplyTransfer turns the positive
 * counts into TransferCitizens calls; ResetTransfer and OnSecondaryClusterClosed throw the pending
 * moves away. BaseClusterToManage and SecondaryClusterToManage are set only by
 * PrepareTransferSimulationForSelectedClusters, which must run before reset, apply or close.
 */
using DG.Tweening;
using PC.Citizens;
using PC.ViewModels;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using VM;
using Zenject;

namespace PC.UI
{
    public class PCUIClusterTransferController : MonoBehaviour
    {
        /// <summary>
        /// Tween durations, in seconds.
        /// </summary>
        private const  float   ApproveAndCancelAnimationsDuration      = 0.2f;
        /// <summary>
        /// Vertical distance, in UI units, between the hidden and shown positions of the buttons
        /// container.
        /// </summary>
        private const  int     ApproveAndCancelYAnimationOffset        = 50;
        private const  float   SecondaryContainerFadingDuration        = 0.3f;
        private const  int     InitialButtonsContainerAnchoredPositionYOffset = -50;
        [Inject] private LazyInject<PCClusterController> ClusterController;
        [Inject] private PCCitizenManager CitizenManager;

        public VMEventVoid EventClusterDataChanged = new();

        [SerializeField] private PCDistrictViewModel BaseClusterViewModel;
        [SerializeField] private PCDistrictViewModel SecondaryClusterViewModel;

        [Header("Buttons Contorller")]
        [SerializeField] private GameObject     ButtonsContainer;
        [SerializeField] private RectTransform  ButtonsContainerRect;
        [SerializeField]
        private CanvasGroup CanvasGroup;

        [Header("Secondary District Container")]
        [SerializeField] private CanvasGroup SecondaryContainerCanvasGroup;

        /// <summary>
        /// Base local position of the buttons container, captured in OnEnable after the anchored
        /// offset is applied.
        /// </summary>
        private Vector2    InitButtonsContainerPos;
        private PCCluster  SecondaryClusterToManage;
        private PCCluster  BaseClusterToManage;
        
        /// <summary>
        /// Raised after every change to pending counts; while enabled, UpdateButtonsState is its
        /// handler.
        /// </summary>
        private event Action OnTribesPretransferValueChanged;

        private void OnEnable()
        {
            OnTribesPretransferValueChanged += UpdateButtonsState;
        
            ButtonsContainerRect.anchoredPosition = new Vector2(0f, InitialButtonsContainerAnchoredPositionYOffset);
            // The base is read only after the anchored position is set, so all later moves are
            // relative to the -50 offset.
            InitButtonsContainerPos               = ButtonsContainerRect.localPosition;

            ActivateButtons(false, false);
        }

        private void OnDisable()
        {
            OnTribesPretransferValueChanged -= UpdateButtonsState;
        }

        private void ActivateButtons(bool activate, bool animate = true)
        {
            // The instant path puts the container at the shown height for both states and only
            // switches visibility and alpha.
            if (!animate)
            {
                ButtonsContainer.SetActive(activate);
                CanvasGroup.interactable = activate;
                ButtonsContainerRect.localPosition = new Vector2(InitButtonsContainerPos.x, InitButtonsContainerPos.y + ApproveAndCancelYAnimationOffset);
                CanvasGroup.alpha = activate ? 1 : 0;
            }
            else if (activate)
            {
                ButtonsContainer.SetActive(true);
                // SetUpdate(true) runs the tweens on unscaled time, so they still play when
                // Time.timeScale is 0.
                ButtonsContainerRect.DOLocalMove(new Vector3(0f, InitButtonsContainerPos.y + ApproveAndCancelYAnimationOffset), ApproveAndCancelAnimationsDuration).SetUpdate(true);
                // Clicks are enabled only once the fade-in has finished.
                CanvasGroup.DOFade(1, ApproveAndCancelAnimationsDuration).SetUpdate(true).OnComplete(() => { CanvasGroup.interactable = true; });
            }
            else
            {
                // Clicks are cut off immediately, while the container slides back down to the base
                // and is deactivated only after the fade ends, so the fade stays visible.
                CanvasGroup.interactable = false;
                ButtonsContainerRect.DOLocalMove(new Vector3(0f, InitButtonsContainerPos.y), ApproveAndCancelAnimationsDuration).SetUpdate(true);
                CanvasGroup.DOFade(0, ApproveAndCancelAnimationsDuration).SetUpdate(true).OnComplete(() => { ButtonsContainer.SetActive(false); });
            }
        }

        /// <summary>
        /// Needs both managed clusters from an earlier prepare call.
        /// </summary>
        public void ResetTransfer()
        {
            foreach (var viewModel in BaseClusterViewModel.TribesInDistrict)
            {
                viewModel.TransferCount = 0;
            }

            foreach (var viewModel in SecondaryClusterViewModel.TribesInDistrict)
            {
                viewModel.TransferCount = 0;
            }

            BaseClusterToManage.ClusterCitizenManager.TransferCache.Clear();
            SecondaryClusterToManage.ClusterCitizenManager.TransferCache.Clear();
            
            BaseClusterToManage.ClusterCitizenManager.ClusterCrimeManager.RefreshCrime(false,false);
            SecondaryClusterToManage.ClusterCitizenManager.ClusterCrimeManager.RefreshCrime(false,false);
            
            // Preparing again re-reads the cluster models and recomputes which tribes can be added
            // or transferred from the now-cleared counts.
            PrepareTransferSimulationForSelectedClusters();

            RefreshInteractibilityForAllTribesButtons();
            // With every count at zero, the handler hides the approve/cancel buttons.
            OnTribesPretransferValueChanged?.Invoke();
        }

        public void ApplyTransfer()
        {
            ExecuteTransfer();
            // ExecuteTransfer has already zeroed all counts, so the buttons are recomputed and the
            // event hides them.
            RefreshInteractibilityForAllTribesButtons();
            
            OnTribesPretransferValueChanged?.Invoke();
        }

        public void OnSecondaryClusterSelected()
        {
            PrepareTransferSimulationForSelectedClusters();
            OnTribesPretransferValueChanged?.Invoke();
        }

        public void OnSecondaryClusterClosed()
        {
            // Nothing to undo if no secondary district was ever prepared.
            if (SecondaryClusterToManage == null) return;
            
            foreach (var viewModel in BaseClusterViewModel.TribesInDistrict)
            {
                viewModel.TransferCount = 0;
            }

            foreach (var viewModel in SecondaryClusterViewModel.TribesInDistrict)
            {
                viewModel.TransferCount = 0;
            }

            BaseClusterToManage.ClusterCitizenManager.TransferCache?.Clear();
            SecondaryClusterToManage.ClusterCitizenManager.TransferCache?.Clear();
            
            // Must run before SecondaryClusterToManage is cleared, because it dereferences both
            // clusters.
            CloseTransferSimulationForSelectedClusters();
            
            SecondaryClusterToManage = null;
            OnTribesPretransferValueChanged?.Invoke();
            DisableInteractibilityForAllTribesButtons();
        }

        public void OnMigrationModeToggled(bool active)
        {
            // Plays the fade-in even when the method returns early below.
            FadeInSecondaryClusterIfEmpty();

            // Before the first prepare call, at least one cluster is unset and simulation state is
            // left untouched.
            if (!BaseClusterToManage || !SecondaryClusterToManage) return;

            if (active)
            {
                PrepareTransferSimulationForSelectedClusters();
            }
            else
            {
                CloseTransferSimulationForSelectedClusters();
            }
        }

        /// <summary>
        /// Fades the secondary container to fully transparent, runs the callback while it is
        /// invisible, then fades back in; each half takes 0.3 s.
        /// </summary>
        public void WaitForSecondaryContainerFadeInAnimation(Action onFadingFinished)
        {
            SecondaryContainerCanvasGroup.DOFade(0f, SecondaryContainerFadingDuration).SetUpdate(true).OnComplete(()=>
            {
                onFadingFinished?.Invoke();
                SecondaryContainerCanvasGroup.DOFade(1f, SecondaryContainerFadingDuration).SetUpdate(true);
            });
        }

        private void FadeInSecondaryClusterIfEmpty()
        {
            if (SecondaryClusterToManage == null)
            {
                SecondaryContainerCanvasGroup.alpha = 0f;
                // Starting from alpha 0 makes the empty container fade in over 0.5 s.
                SecondaryContainerCanvasGroup.DOFade(1f, 0.5f).SetUpdate(true);
            }
        }

        private void PrepareTransferSimulationForSelectedClusters()
        {
            // Enters transfer mode on the cluster controller through its WithoutNotify setter.
            ClusterController.Value.SetIsInTransferModeWithoutNotify(true);

            BaseClusterToManage      = BaseClusterViewModel.ClusterModel;
            SecondaryClusterToManage = SecondaryClusterViewModel.ClusterModel;
            
            BaseClusterToManage.ClusterCitizenManager.PrepareTransferSimulation();
            SecondaryClusterToManage.ClusterCitizenManager.PrepareTransferSimulation();
            
            // For each tribe present in both districts, the add button on the secondary side is
            // enabled only when the base side still has citizens of that tribe, counting pending
            // moves. The tribe can be transferred at all when either side has any, sick citizens
            // included. Tribes found in only one district keep their previous flags.
            foreach (var element in BaseClusterViewModel.TribesInDistrict)
            {
                PCCitizenTribeInfoInClusterModel SecondaryElement = SecondaryClusterViewModel.TribesInDistrict.FirstOrDefault(tribe => tribe.Tribe == element.Tribe);

                if (SecondaryElement != null)
                {
                    bool CanCitizenBeAdded = element.PopulationCountWithTransferIncluded > 0;

                    bool IsTransferAvailable = element.PopulationCountAllowSickWithTransferIncluded         > 0 ||
                                                     SecondaryElement.PopulationCountAllowSickWithTransferIncluded > 0;
                    
                    SecondaryElement.CanCitizenBeAdded = CanCitizenBeAdded;
                    SecondaryElement.IsAvailableForTransfer = IsTransferAvailable;
                }
            }

            // Mirror pass: the base side's add button depends on the secondary side's population.
            // For example, base 3 and secondary 0 leaves the secondary button on and the base
            // button off.
            foreach (var element in SecondaryClusterViewModel.TribesInDistrict)
            {
                PCCitizenTribeInfoInClusterModel BaseElement = BaseClusterViewModel.TribesInDistrict.FirstOrDefault(tribe => tribe.Tribe == element.Tribe);

                if (BaseElement != null)
                {
                    bool CanCitizenBeAdded = element.PopulationCountWithTransferIncluded > 0;

                    bool IsTransferAvailable = element.PopulationCountAllowSickWithTransferIncluded  > 0 ||
                                                     BaseElement.PopulationCountAllowSickWithTransferIncluded > 0;
                    
                    BaseElement.CanCitizenBeAdded = CanCitizenBeAdded;
                    BaseElement.IsAvailableForTransfer = IsTransferAvailable;
                }
            }
        }

        /// <summary>
        /// Adding on one side takes a citizen from the other, so each side's add button follows the
        /// opposite side's population after pending moves.
        /// </summary>
        private void RefreshInteractabilityOfAddButton(PCCitizenTribeInfoInClusterModel BaseTribeElement, PCCitizenTribeInfoInClusterModel SecondaryTribeElement)
        {
            if (BaseTribeElement.PopulationCountWithTransferIncluded > 0)
            {
                SecondaryTribeElement.CanCitizenBeAdded = true;
            }
            
            else
            {
                SecondaryTribeElement.CanCitizenBeAdded = false;
            }

            if (SecondaryTribeElement.PopulationCountWithTransferIncluded > 0)
            {
                BaseTribeElement.CanCitizenBeAdded = true;
            }
            else
            {
                BaseTribeElement.CanCitizenBeAdded = false;
            }
        }

        private void DisableInteractabilityOfAddButton(PCCitizenTribeInfoInClusterModel BaseTribeElement, PCCitizenTribeInfoInClusterModel SecondaryTribeElement)
        {
            SecondaryTribeElement.CanCitizenBeAdded = false;

            BaseTribeElement.CanCitizenBeAdded = false;
        }

        private void CloseTransferSimulationForSelectedClusters()
        {
            BaseClusterToManage.ClusterCitizenManager.ClearTransferSimulation();
            SecondaryClusterToManage.ClusterCitizenManager.ClearTransferSimulation();

            BaseClusterToManage.ClusterCitizenManager.ClusterCrimeManager.RefreshCrime(false, false);
            SecondaryClusterToManage.ClusterCitizenManager.ClusterCrimeManager.RefreshCrime(false, false);
            ClusterController.Value.SetIsInTransferModeWithoutNotify(false);
        }
        
        /// <summary>
        /// The cache entry is recorded on the cluster that loses the citizen, with the receiving
        /// cluster as the target.
        /// </summary>
        private void CacheCitizensToTransfer(PCCluster incrementCluster, PCCluster decrementCluster, PCCitizenTribe tribeToTransferFrom)
        {
            decrementCluster.ClusterCitizenManager.CacheTransferData(incrementCluster, tribeToTransferFrom);
        }

        public void BaseClusterTribeAddButtonClicked(PCCitizenTribe citizenTribeToAdd)
        {
            ChangeClustersCitizenTribeCount(BaseClusterViewModel, SecondaryClusterViewModel, citizenTribeToAdd);
        }

        public void SecondaryClusterTribeAddButtonClicked(PCCitizenTribe citizenTribeToAdd)
        {
            ChangeClustersCitizenTribeCount(SecondaryClusterViewModel, BaseClusterViewModel, citizenTribeToAdd);
        }

        /// <summary>
        /// The first view model gains the citizen and the second loses it. Despite their names,
        /// baseTribeElement is the receiving side and secondaryTribeElement the giving side,
        /// whichever district each belongs to.
        /// </summary>
        private void ChangeClustersCitizenTribeCount(PCDistrictViewModel clusterViewModelToIncrement, PCDistrictViewModel clusterViewModelToDecrement, PCCitizenTribe citizenTribeToTransfer)
        {
            // Getting both tribe info view models
            var baseTribeElement = clusterViewModelToIncrement.TribesInDistrict.FirstOrDefault(tribeModel => tribeModel.Tribe == citizenTribeToTransfer);
            var secondaryTribeElement = clusterViewModelToDecrement.TribesInDistrict.FirstOrDefault(tribeModel => tribeModel.Tribe == citizenTribeToTransfer);

            // The tribe must have an entry in both districts.
            if (baseTribeElement == null || secondaryTribeElement == null)
                return;

            // If there are no citizens of this tribe left in the decremented cluster, nothing can be transferred
            if (secondaryTribeElement.PopulationCountWithTransferIncluded <= 0)
                return;

            CacheCitizensToTransfer(clusterViewModelToIncrement.ClusterModel, clusterViewModelToDecrement.ClusterModel, citizenTribeToTransfer);

            // A click on the base add button for a tribe shown as 2 in the secondary district
            // gives base TransferCount +1 and secondary -1. The secondary then shows 1, and a
            // third click would be refused by the check above.
            baseTribeElement.TransferCount++;

            secondaryTribeElement.TransferCount--;

            RefreshInteractabilityOfAddButton(baseTribeElement, secondaryTribeElement);
            
            // One side now has a positive count, so the approve/cancel buttons are shown.
            OnTribesPretransferValueChanged?.Invoke();

            // Each other active tribe recomputes its predicted relation change toward the
            // transferred tribe.
            foreach (PCCitizenTribe tribe in CitizenManager.GetActiveTribes())
            {
                if (tribe != baseTribeElement.Tribe)
                {
                    tribe.GetRelations()[baseTribeElement.Tribe].CalculatePredictionChangeAfterClusterTransfer();
                }
            }
        }

        /// <summary>
        /// Only positive counts are collected, because each negative count mirrors a positive one
        /// on the other side. All counts are zeroed during collection.
        /// </summary>
        private void ExecuteTransfer()
        {
            List<Tuple<PCCitizenTribe, int>> baseClusterCitizenBufferForTransfer = new List<Tuple<PCCitizenTribe, int>>();
            List<Tuple<PCCitizenTribe, int>> secondaryClusterCitizenBufferForTransfer = new List<Tuple<PCCitizenTribe, int>>();

            foreach (var tribeModel in BaseClusterViewModel.TribesInDistrict)
            {
                if (tribeModel.TransferCount > 0)
                {
                    Tuple<PCCitizenTribe, int> newTuple = new Tuple<PCCitizenTribe, int>(tribeModel.Tribe, tribeModel.TransferCount);
                    baseClusterCitizenBufferForTransfer.Add(newTuple);
                }

                tribeModel.TransferCount = 0;
            }

            foreach (var tribeModel in SecondaryClusterViewModel.TribesInDistrict)
            {
                if (tribeModel.TransferCount > 0)
                {
                    Tuple<PCCitizenTribe, int> newTuple = new Tuple<PCCitizenTribe, int>(tribeModel.Tribe, tribeModel.TransferCount);
                    secondaryClusterCitizenBufferForTransfer.Add(newTuple);
                }

                tribeModel.TransferCount = 0;
            }

            if (secondaryClusterCitizenBufferForTransfer.Any())
            {
                // Tribes the secondary district gains go to the base district's manager, with the
                // secondary cluster as the argument.
                BaseClusterToManage.ClusterCitizenManager.TransferCitizens(SecondaryClusterToManage, secondaryClusterCitizenBufferForTransfer);
            }

            if (baseClusterCitizenBufferForTransfer.Any())
            {
                // With base +2 and secondary -2 for one tribe, only this call runs, receiving a
                // single (tribe, 2) entry.
                SecondaryClusterToManage.ClusterCitizenManager.TransferCitizens(BaseClusterToManage, baseClusterCitizenBufferForTransfer);
            }
            
            // Listeners are notified after both transfers, even when neither buffer had entries.
            EventClusterDataChanged?.Invoke();
        }

        private void RefreshInteractibilityForAllTribesButtons()
        {
            // Tribes are paired by list index, not by tribe, so both districts' lists must share
            // their order and the secondary list must be at least as long.
            for (int i = 0; i < BaseClusterViewModel.TribesInDistrict.Count; i++)
            {
                RefreshInteractabilityOfAddButton(BaseClusterViewModel.TribesInDistrict[i],
                                                  SecondaryClusterViewModel.TribesInDistrict[i]);
            }
        }

        private void DisableInteractibilityForAllTribesButtons()
        {
            for (int i = 0; i < BaseClusterViewModel.TribesInDistrict.Count; i++)
            {
                DisableInteractabilityOfAddButton(BaseClusterViewModel.TribesInDistrict[i],
                                                  SecondaryClusterViewModel.TribesInDistrict[i]);
            }
        }

        private void UpdateButtonsState()
        {
            // One positive count on either side is enough to show the buttons; the method returns
            // at the first one found.
            foreach (var tribeModel in BaseClusterViewModel.TribesInDistrict)
            {
                if (tribeModel.TransferCount > 0)
                {
                    ActivateButtons(true);
                    return;
                }
            }

            foreach (var tribeModel in SecondaryClusterViewModel.TribesInDistrict)
            {
                if (tribeModel.TransferCount > 0)
                {
                    ActivateButtons(true);
                    return;
                }
            }

            // No pending moves remain, so the buttons slide out and fade.
            ActivateButtons(false);
        }
    }
}
