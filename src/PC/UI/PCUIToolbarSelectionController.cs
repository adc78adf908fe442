/*
 * Gamepad radial selection between toolbar regions. A toggle input shows or hides a selection
 * center. While it is shown, each frame compares the movement stick's direction with the direction
 * from the center to each active toolbar, enters the best-matching toolbar as the navigation
 * region, slides an indicator towards it and updates the selection glows. Hiding remembers the
 * last toolbar for the next show. It also keeps UI movement mode on until the stick returns to
 * zero, so the stick input still held at hide time does not go straight into normal movement.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PC.PCInput;
using PC.TerrainGrid;
using UnityEngine;
using Zenject;

namespace PC.UI
{
    public class PCUIToolbarSelectionController : MonoBehaviour
    {
        /// <summary>
        /// First instance to wake becomes the shared instance.
        /// </summary>
        public static PCUIToolbarSelectionController Instance;

        [SerializeField] private List<PCUIRegion> Toolbars;

        [SerializeField] private GameObject SelectionCenter;
        [SerializeField] private Transform SelectionIndicator;

        [SerializeField] private float IndicatorMovementSpeed;

        [SerializeField] private bool ShowDebugInfo;

        [Inject] private IInputManager InputManager;
        [Inject] private PCUIRegionNavigationController RegionNavigationController;
        [Inject] private PCUIBlockingOverlay BlockingOverlay;

        [Inject] private PCTerrainGridSelectionController TerrainGridSelectionController;

        public Action EventToolbarSelectionShown;
        public Action EventToolbarSelectionHidden;

        private PCUIRegion CurrentlyAimedToolbar;
        private PCUIRegion PreviouslyAimedToolbar;
        private Vector3 InputVector;
        /// <summary>
        /// Set on Hide and cleared by Show or by Update once the stick input is exactly zero; that
        /// Update check also turns UI movement mode off.
        /// </summary>
        private bool MovementModeIsLockedAfterToolbarSelection;
        public bool IsSelectionShown;

        /// <summary>
        /// Set from outside through PauseToolbarSelectionUpdate; while true, Update does nothing.
        /// </summary>
        private bool UpdatePaused                                = false;

        private void Awake()
        {
            if (!Instance)
            {
                Instance = this;
            }
            else if (Instance && Instance != this)
            {
                DestroyImmediate(this);
            }



            InputManager.EventToolbarSelectionToggle += OnEventToolbarSelectionToggle;
            InputManager.EventToggleGamepadDebugInfo += (newValue) => ShowDebugInfo = newValue;
            BlockingOverlay.EventBlockingOverlayShown += OnEventBlockingOverlayShown;

            SelectionCenter.SetActive(false);

            // Both start on the first listed toolbar (null for an empty list), so the first show
            // has a target before any stick input.
            CurrentlyAimedToolbar = Toolbars.FirstOrDefault();
            PreviouslyAimedToolbar = Toolbars.FirstOrDefault();
        }

        private void Update()
        {
            // While building on the terrain grid, no part of Update runs, including the
            // movement-mode unlock.
            if (TerrainGridSelectionController.IsDuringBuilding()) return;
            if (UpdatePaused) return;

            InputVector = InputManager.MoveAxisRawVector;

            // Runs before the selection-center check, so the unlock still happens after Hide, when
            // the center is inactive.
            if (MovementModeIsLockedAfterToolbarSelection && MovementModeCanBeUnlocked())
            {
                MovementModeIsLockedAfterToolbarSelection = false;
                InputManager.SetUIMovementMode(false);
            }

            if (!SelectionCenter.activeInHierarchy) return;

            var closestAngle = float.MaxValue;
            if (InputVector != Vector3.zero)
            {
                PCUIRegion closestToolbar = null;
                foreach (var toolbar in Toolbars)
                {
                    // The absolute signed angle weighs both sides of the stick direction equally.
                    // For example, with input (1,0,0), a toolbar up and to the right at 45° scores
                    // 45 and one straight up scores 90, so the first wins. The strict < keeps the
                    // earlier toolbar on ties.
                    var angleToToolbar = Mathf.Abs(GetAngleToToolbar(toolbar, InputVector));
                    // Inactive toolbars are skipped; only the closest match is kept here and
                    // entered after the loop.
                    if (angleToToolbar < closestAngle && toolbar.isActiveAndEnabled)
                {
                        closestToolbar = toolbar;
                        closestAngle = angleToToolbar;
                    }
                }

                // A new region is entered only when the best match differs from the current one,
                // so holding the stick towards the same toolbar does not re-enter it every frame.
                if (closestToolbar != null && RegionNavigationController.CurrentRegion != closestToolbar)
                {
                    if (RegionNavigationController)
                    {
                        RegionNavigationController.TopLevelRegionExit();
                    }

                    CurrentlyAimedToolbar = closestToolbar;
                    CurrentlyAimedToolbar.EnterRegionInFirstView();
                    PreviouslyAimedToolbar = CurrentlyAimedToolbar;
                }
            }
            else
            {
                // If we've hidden the toolbar selection, store the last toolbar, then show it again

                if (CurrentlyAimedToolbar == null && PreviouslyAimedToolbar != null)
                {
                    CurrentlyAimedToolbar = PreviouslyAimedToolbar;
                }

                // With the stick released, a gamepad user who has left the aimed toolbar is put
                // back into it; in keyboard/mouse mode the current region is left alone.
                if (RegionNavigationController.CurrentRegion != CurrentlyAimedToolbar && InputManager.InputMode != EInputMode.KeyboardMouse)
                {
                    CurrentlyAimedToolbar.EnterRegionInFirstView();
                }
            }

            MoveSelectionIndicatorTowardsTargetToolbar();
            ActivateProperSelectionGlow();
        }

        private bool MovementModeCanBeUnlocked()
        {
            return InputVector == Vector3.zero;
        }

        private void MoveSelectionIndicatorTowardsTargetToolbar()
        {
            Vector3 vector;

            if (CurrentlyAimedToolbar != null)
            {
                vector = CurrentlyAimedToolbar.transform.position;
            }
            else
            {
                vector = SelectionCenter.transform.position;
            }

            // A fixed fraction of the remaining distance per frame: with a speed of 0.2 the
            // indicator covers 20% of the gap each frame, easing in. With no aimed toolbar it
            // drifts back to the center.
            SelectionIndicator.position = Vector3.Lerp(SelectionIndicator.position, vector, IndicatorMovementSpeed);
        }

        private float GetAngleToToolbar(PCUIRegion toolbar, Vector3 inputVector)
        {
            var toolbarVector = toolbar.transform.position - SelectionCenter.transform.position;
            // Measured around the Z axis, i.e. in the UI's screen plane.
            return Vector3.SignedAngle(inputVector, toolbarVector, Vector3.forward);
        }

        private void Show()
        {
            SelectionCenter.SetActive(true);
            SelectionIndicator.localPosition = Vector3.zero;
            // UI movement mode is switched on while the selection is open; clearing the lock flag
            // stops Update from switching it off on the next zero-input frame.
            InputManager.SetUIMovementMode(true);
            MovementModeIsLockedAfterToolbarSelection = false;
            ActivateProperSelectionGlow();

            IsSelectionShown = true;

            if (PreviouslyAimedToolbar && !PreviouslyAimedToolbar.isActiveAndEnabled)
            {
                // An inactive remembered toolbar is swapped for the first active one; First throws
                // InvalidOperationException when no toolbar is active.
                PreviouslyAimedToolbar = Toolbars.First(t => t.isActiveAndEnabled == true);
                CurrentlyAimedToolbar = PreviouslyAimedToolbar;
            }

            EventToolbarSelectionShown?.Invoke();
        }

        private void Hide()
        {
            SelectionCenter.SetActive(false);
            MovementModeIsLockedAfterToolbarSelection = true;

            if (CurrentlyAimedToolbar)
            {
                // Remembered so the next Show, or a zero-input frame, can aim at it again.
                PreviouslyAimedToolbar = CurrentlyAimedToolbar;
            }

            // Exit any region within the currently aimed toolbar, so that we exit back to normal camera movement rather than getting stuck in toolbar's subregion
            if (CurrentlyAimedToolbar && RegionNavigationController.CurrentRegion == CurrentlyAimedToolbar)
            {
                RegionNavigationController.TopLevelRegionExit();
            }

            // With no aimed toolbar, ActivateProperSelectionGlow leaves the glow only on the
            // navigation controller's current region, if that is a toolbar.
            CurrentlyAimedToolbar = null;

            ActivateProperSelectionGlow();
            IsSelectionShown = false;

            EventToolbarSelectionHidden?.Invoke();
        }

        private void OnEventToolbarSelectionToggle()
        {
            if (IsSelectionShown)
            {
                if (CurrentlyAimedToolbar && RegionNavigationController.CurrentRegion == CurrentlyAimedToolbar)
                {
                    RegionNavigationController.TopLevelRegionExit();
                }

                Hide();
            }
            else
            {
                Show();
            }
        }

        private void OnEventBlockingOverlayShown()
        {
            if (IsSelectionShown)
            {
                Hide();
            }
        }

        private void ActivateProperSelectionGlow()
        {
            for (var i = 0; i < Toolbars.Count; i++)
            {
                // A toolbar glows when it is aimed at or when it is the region the navigation
                // controller is in, so two toolbars can glow at once.
                Toolbars[i].ActivateSelectionGlow(Toolbars[i] == CurrentlyAimedToolbar || Toolbars[i] == RegionNavigationController.CurrentRegion);
            }
        }

        private bool AreToolbarsCurrentlyBlockedByView()
        {
            // True when the current region is a tooltip region or a view that blocks the toolbars;
            // with no current region it is false.
            return RegionNavigationController.CurrentRegion != null && (RegionNavigationController.CurrentRegion.ViewShouldBlockToolbarsViews || RegionNavigationController.CurrentRegion.IsThisTooltipRegion);
        }

        public void HideToolbarSelection()
        {
            if (IsSelectionShown)
            {
                Hide();
            }
        }

        public void PauseToolbarSelectionUpdate(bool pause)
        {
            UpdatePaused = pause;
        }

        // Gamepad debug
        private void OnGUI()
        {
            if (!ShowDebugInfo) return;

            var currentAimedToolbarName = "null!";

            if (CurrentlyAimedToolbar != null)
            {
                currentAimedToolbarName = CurrentlyAimedToolbar.name;
            }

            float labelYPositionAddition = 0;
            // Each call returns the next row: labels start at y 75 and move down 20 pixels per
            // call (75, 95, 115, ...).
            Rect GetDebugLabelRect()
            {
                var rect = new Rect(250, 75 + labelYPositionAddition, 1000, 100);
                labelYPositionAddition += 20;
                return rect;
            }

            GUI.Label(GetDebugLabelRect(), $"is selection center active: {SelectionCenter.activeInHierarchy}");
            GUI.Label(GetDebugLabelRect(), $"AreToolbarsCurrentlyBlockedByView(): {AreToolbarsCurrentlyBlockedByView()}");
            GUI.Label(GetDebugLabelRect(), $"currently aimed toolbar: {currentAimedToolbarName}");

            GUI.Label(GetDebugLabelRect(), $"input vector: {InputVector}");
            GUI.Label(GetDebugLabelRect(), $"MovementModeWaitsForZeroInputVector: {MovementModeIsLockedAfterToolbarSelection}");

            GUI.Label(GetDebugLabelRect(), "--- angles to toolbars:");
            foreach (var toolbar in Toolbars)
            {
                if(toolbar == null) return;
                GUI.Label(GetDebugLabelRect(), $"{toolbar.name}: {GetAngleToToolbar(toolbar, InputVector)}");
            }

        }
    }
}
