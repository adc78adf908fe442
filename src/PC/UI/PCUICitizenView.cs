/*
 * Detail panel for one citizen, showing general info, the current action and statuses, carried
 * equipment and the traits that affect the citizen. ShowCitizen first drops the subscriptions of
 * the previous citizen and refreshes every subview. It then subscribes to the citizen's death and
 * to global trait activation changes before rolling the panel in and showing it. On each update,
 * once the panel is initialized and shown, it rolls in while a citizen is selected on the terrain
 * grid and rolls out otherwise. Initialize must be called before updates do anything, and later
 * calls to it are ignored.
 */
using PC.Traits;
using PC.ViewModels;
using Sirenix.OdinInspector;
using System;
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;
using Zenject;
using PC.Citizens;
using PC.Citizens.Needs;
using PC.Positions;
using PC.TerrainGrid;

namespace PC.UI
{
    public class PCUICitizenView : PCUIViewExpanded, IUpdatable
    {
        [Inject]
        private PCTraitsManager TraitsManager;

        /// <summary>
        /// Optional injection. When it is absent, PCUpdate takes the roll-out branch on every call.
        /// </summary>
        [InjectOptional]
        private PCTerrainGridSelectionController SelectionController;

        [Header("Citizen View")]
        [SerializeField]
        private PCUICitizenViewCitizenGeneralInfo CitizenGeneralInfo;

        [SerializeField]
        private PCUICitizenViewCitizenActionInfo ActionInfo;

        [SerializeField]
        private PCUICitizenViewCitizenEquipmentInfo EquipmentInfo;

        [SerializeField]
        private PCUITraitLabel TraitsView;

        [SerializeField]
        public PCUIAnimatedView AnimationController;

        private IVisibleCitizen VisibleCitizen;
        private PCCitizen Citizen;

        /// <summary>
        /// Set by the first Initialize call. PCUpdate does nothing until it is true.
        /// </summary>
        private bool Initialized;

        public void Initialize()
        {
            if(!Initialized)
            {
                Initialized = true;

                EquipmentInfo.Initialize();

                // The panel starts rolled out until a citizen is shown.
                AnimationController.TryRollOut();
            }
        }

        public void ShowCitizen(IVisibleCitizen visibleCitizen)
        {
            // Must run before the citizen fields are replaced, because it unsubscribes from the
            // citizen that is still stored.
            ClearCallbacks();

            VisibleCitizen = visibleCitizen;
            Citizen = VisibleCitizen.GetCitizen();

            RefreshView();

            // A plain add is enough here, since ClearCallbacks has already removed this view's
            // death handler from the previous citizen.
            Citizen.EventDeath += OnCitizenDeath;
            TraitsManager.GetState().EventActiveTraitsChanged -= OnActiveTraitsChanged;
            TraitsManager.GetState().EventActiveTraitsChanged += OnActiveTraitsChanged;

            AnimationController.TryRollIn(true);

            Show();
        }

        public void PCUpdate()
        {
            if(!Initialized || !IsShown)
            {
                return;
            }

            // Only whether some citizen is selected matters; the selected citizen itself is
            // discarded.
            if(SelectionController && SelectionController.IsCitizenSelected(out _))
            {
                AnimationController.TryRollIn(true);
            }
            else
            {
                AnimationController.TryRollOut();
            }
        }

        public override void ResetView()
        {
            base.ResetView();

            // Resetting also detaches every event this view and its subviews hold.
            ClearCallbacks();
        }

        private void RefreshView()
        {
            CitizenGeneralInfo.Set(Citizen, VisibleCitizen.GetSprite());
            ActionInfo.Set(Citizen);
            EquipmentInfo.Set(Citizen, VisibleCitizen.GetExecutor());
            TraitsView.Set(AffectedByTraits());
        }

        /// <summary>
        /// Collects the activated traits of the two citizen-related functional types and keeps
        /// those the citizen is affected by. A tribe-feature trait whose affected tribes include
        /// the citizen's tribe also passes, even when IsAffectedByTrait returns false.
        /// </summary>
        private List<PCTraitInstance> AffectedByTraits()
        {
            List<PCTraitInstance> traits = new List<PCTraitInstance>(TraitsManager.GetActivatedTraitsByType(PCDataTraitsTuple.EFunctionalType.CitizenRelatedFactors, true));

            traits.AddRange(TraitsManager.GetActivatedTraitsByType(PCDataTraitsTuple.EFunctionalType.AffectingCitizensGlobally, true));

            return traits.Where
            (
                calssTrait => Citizen.CitizenTraitsManager.IsAffectedByTrait(calssTrait) ||

                (calssTrait is PCTraitInstanceModifyTribeFeature tribeFeatureTrait && tribeFeatureTrait.AffectedTribes.Contains(Citizen.Tribe))

            ).ToList();
        }

        private void OnActiveTraitsChanged(PCTraitInstance traitInstance, bool active)
        {
            // Only these two types feed AffectedByTraits, so changes to other trait types leave
            // the list as it was.
            if(traitInstance.FunctionalType == PCDataTraitsTuple.EFunctionalType.CitizenRelatedFactors || traitInstance.FunctionalType == PCDataTraitsTuple.EFunctionalType.AffectingCitizensGlobally)
            {
                TraitsView.Set(AffectedByTraits());
            }
        }

        private void OnCitizenDeath(PCCitizen citizen)
        {
            AnimationController.TryRollOut();
            // After a death the view drops its trait subscription and both citizen references, so
            // a later ShowCitizen starts clean.
            TraitsManager.GetState().EventActiveTraitsChanged -= OnActiveTraitsChanged;

            if(Citizen)
            {
                Citizen.EventDeath -= OnCitizenDeath;
            }

            VisibleCitizen = null;
            Citizen = null;
        }

        private void ClearCallbacks()
        {
            TraitsManager.GetState().EventActiveTraitsChanged -= OnActiveTraitsChanged;

            // Citizen is null before the first ShowCitizen and after a death.
            if(Citizen)
            {
                Citizen.EventDeath -= OnCitizenDeath;
            }

            CitizenGeneralInfo.RemoveCallbacks();
            ActionInfo.RemoveCallbacks();
        }

        protected override void OnBackgroundClickAction()
        {
            // A background click rolls the panel out only when the pointer is not over it.
            if(!IsHovered)
            {
                AnimationController.TryRollOut();
            }
        }
    }
}
