/*
 * Simulates a UI pointer for gamepad players, using one PointerEventData whose position is the
 * virtual cursor. There are two modes. In the centered mode, some GameObject activates the cursor;
 * it then raycasts from the screen center every frame, selects Selectables through the EventSystem
 * and hovers and drags billboards with the Submit button. In the moving mode, the gamepad cursor
 * button toggles the mode, which also turns the centered cursor on. The stick then moves the
 * pointer, sends pointer enter and exit events to Selectables, keeps their fixed tooltips in
 * TooltipStack, and clicks the hovered Selectable on submit. Leaving either mode recenters the
 * pointer and restores the earlier selection at the end of the frame.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PC.PCInput;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using VM;
using Zenject;

namespace PC.UI
{
    public class PCUICursorSimulator : MonoBehaviour
    {
        /// <summary>
        /// Shared buffer that RaycastAll refills each frame. OnGUI also reads it to list the latest
        /// hits.
        /// </summary>
        private List<RaycastResult> RaycastResults = new List<RaycastResult>();
        private bool ShouldNullSelectable = true;
        /// <summary>
        /// Seconds of unscaled time the moving cursor must stay over hits that are neither a
        /// Selectable nor a tooltip before hover and tooltips are dropped. At 60 fps (about 0.0167
        /// s per frame) that is roughly 30 frames. Any matching hit resets it to .5.
        /// </summary>
        private float PointerExitCooldown = .5f;

        /// <summary>
        /// Maps each hovered Selectable to its open VMFixedTooltip. Last() is read as the top of
        /// the stack: a new tooltip nested under the last one's transform leaves the last one open,
        /// and any other new tooltip closes it.
        /// </summary>
        private Dictionary<Selectable, VMFixedTooltip> TooltipStack = new Dictionary<Selectable, VMFixedTooltip>();
        
        [SerializeField]
        private bool ShowDebugInfo;
        
        [Inject]
        private IInputManager InputManager;
        [Inject]
        private PCUIGamepadCursor GamepadCursor;
        [Inject]
        private PCUIRegionNavigationController RegionNavigationController;
        /// <summary>
        /// The single simulated pointer used by both modes. Its position is the cursor in screen
        /// pixels, starting at the screen center.
        /// </summary>
        private PointerEventData PointerEventData;
        private PCUIBillboard LastTargetedBillboard;
        private bool IsDuringBillboardDrag;
        private bool IsCenterCursorActive;
        // We need to know, which object has activated our context. It can be our CursorActivator object, but it can also
        // be some dialogue box leftovers, which didn't properly disable this cursor.
        private bool IsContextActivator;
        /// <summary>
        /// Hover target of the moving cursor. ClickOnHoveredSelectable clicks it and the tooltip
        /// logic keys on it.
        /// </summary>
        private Selectable CurrentlyHoveredSelectable;

        
        public bool IsCursorModeActive { get; private set; }
        /// <summary>
        /// Owner of the centered cursor. Only this object, or the simulator itself when it is the
        /// owner, can switch the cursor off. Update also switches it off when the owner becomes
        /// inactive or is destroyed.
        /// </summary>
        private GameObject CursorActivator;
        
        private void Awake()
        {
            // The pointer starts at the screen center, for example (960, 540) on a 1920x1080
            // screen.
            PointerEventData = new PointerEventData(EventSystem.current)
            {
                position = new Vector2(Screen.width / 2f, Screen.height / 2f)
            };

            // Keeps the OnGUI debug overlay in step with the input manager's debug toggle.
            InputManager.EventToggleGamepadDebugInfo += newValue => ShowDebugInfo = newValue;
            InputManager.EventToggleGamepadCursorButtonDown += OnToggleMovingCursorMode;
        }

        private void OnEnable()
        {
            // Clears billboard hover and drag state so an old drag does not carry over after
            // re-enabling.
            LastTargetedBillboard = null;
            IsDuringBillboardDrag = false;
        }

        private void OnDisable()
        {
            // Stops the input manager from thinking the cursor is still over UI while this
            // component is off.
            InputManager.SetIsSimulatedCursorOverUIElement(false);
        }

        private void Update()
        {
            // Mouse and keyboard users have a real pointer, so nothing is simulated.
            if (!InputManager.IsJoystick)
                return;
            
            // The moving mode comes first. Toggling it on also sets IsCenterCursorActive, so both
            // flags can be true at once.
            if(IsCursorModeActive)
                SimulateMovingCursor();
            else if (IsCenterCursorActive)
                SimulateCenteredCursor();

            // An inactive owner goes through the normal deactivation check. A destroyed owner
            // compares equal to null through Unity's overloaded equality, so the else branch does
            // the same teardown directly.
            if(CursorActivator && !CursorActivator.activeInHierarchy)
                DeactivateCenteredCursor(CursorActivator);
            else if (!CursorActivator && IsCenterCursorActive)
            {
                IsCenterCursorActive = false;
                InputManager.SetIsSimulatedCursorOverUIElement(false);
                DisableMovingCursorMode();
                CursorActivator = null;
            }
        }

        private void SimulateCenteredCursor()
        {
            // Drag runs before the raycast, so a held Submit keeps dragging the current billboard
            // whatever the center point now covers.
            SimulateBillboardDrag();
            
            if (IsDuringBillboardDrag)    // If we're dragging a billboard, we shouldn't null anything. If the cursor gets over a Selectable, NavigationController will handle this selectable highlighting itself automatically.
                return;
            
            // First pass: a Selectable anywhere in the hit list wins over billboards, not only the
            // topmost hit.
            EventSystem.current.RaycastAll(PointerEventData, RaycastResults);
            foreach (RaycastResult result in RaycastResults)
            {
                if (TrySearchForSelectable(result))
                {
                    // In SwitchingSelection mode an existing EventSystem selection is left in
                    // place.
                    if (InputManager.InputMode == EInputMode.SwitchingSelection && EventSystem.current.currentSelectedGameObject != null)
                        return;

                     
                    if (LastTargetedBillboard != null)
                    {
                        LastTargetedBillboard.OnPointerExit(null);
                        LastTargetedBillboard = null;
                    }
                    InputManager.SetIsSimulatedCursorOverUIElement(true);
                    // Selecting through the EventSystem lets the Selectable show its own selected
                    // state.
                    EventSystem.current.SetSelectedGameObject(GetProperSelectableFromRaycastResult(result).gameObject);
                    return;
                }
            }
            
            // Second pass, reached only when no hit resolved to a Selectable.
            foreach (RaycastResult result in RaycastResults)
            {
                if (TrySearchForBillboard(result))
                {
                    InputManager.SetIsSimulatedCursorOverUIElement(true);
                    return;
                }
            }

            // Nothing relevant is under the center, so the billboard is exited and the selection
            // is cleared while ShouldNullSelectable holds.
            if (LastTargetedBillboard != null)
            {
                LastTargetedBillboard.OnPointerExit(null);
                LastTargetedBillboard = null;
            }
                
            InputManager.SetIsSimulatedCursorOverUIElement(false);
            if(ShouldNullSelectable)
                EventSystem.current.SetSelectedGameObject(null);
        }

        /// <summary>
        /// Maps the Submit press to OnBeginDrag, holding it to OnDrag every frame, and releasing it
        /// to OnEndDrag. All three get null event data. The press is tested first so the first
        /// frame begins the drag.
        /// </summary>
        private void SimulateBillboardDrag()
        {
            if (LastTargetedBillboard == null)
                return;
            
            if (InputManager.IsSubmitDown && !IsDuringBillboardDrag)
            {
                LastTargetedBillboard.OnBeginDrag(null);
                IsDuringBillboardDrag = true;
            }
            else if (InputManager.IsSubmit)
                LastTargetedBillboard.OnDrag(null);
            else if (InputManager.IsSubmitUp && IsDuringBillboardDrag)
            {
                LastTargetedBillboard.OnEndDrag(null);
                IsDuringBillboardDrag = false;
            }
        }

        /// <summary>
        /// Moving-cursor hit test. It returns true for a hit on a Selectable or tooltip view, which
        /// ends the caller's loop over hits. With an empty hit list it is never called, so the
        /// cooldown only counts down on non-matching hits.
        /// </summary>
        private bool TrySearchForSelectableOrTooltip(RaycastResult result)
        {
            Selectable selectable = GetProperSelectableFromRaycastResult(result);
            VMFixedTooltipView tooltipView = GetFixedTooltipViewFromRaycastResult(result);

            if (selectable == null && tooltipView == null)
            {
                if (CurrentlyHoveredSelectable)
                {
                    // The cooldown is reduced once per non-matching hit, so three such hits in one
                    // frame subtract three frames' worth of time.
                    PointerExitCooldown -= Time.unscaledDeltaTime;
                    
                    if (PointerExitCooldown <= 0)
                    {
                        foreach (KeyValuePair<Selectable,VMFixedTooltip> kvp in TooltipStack)
                        {
                            kvp.Value.OnPointerExit(PointerEventData);
                        }

                        TooltipStack.Clear();
                        PointerExitCooldown = .5f;
                        CurrentlyHoveredSelectable = null;
                    }
                }
                

                return false;
            }

            PointerExitCooldown = .5f;
            
            // The cursor is over a tooltip popup but not a Selectable, so the hover is kept. The
            // hovered Selectable's tooltip is closed only if the popup's parent tooltip is a
            // different one.
            if (selectable == null && tooltipView != null)
            {
                if((CurrentlyHoveredSelectable != null && TooltipStack.ContainsKey(CurrentlyHoveredSelectable)) && TooltipStack[CurrentlyHoveredSelectable] != tooltipView.transform.parent.GetComponent<VMFixedTooltip>())
                {
                    TooltipStack[CurrentlyHoveredSelectable].OnPointerExit(PointerEventData);
                    TooltipStack.Remove(CurrentlyHoveredSelectable);
                }
                return true;
            }
            
            if (selectable != null)
            {
                // First hover: pointer enter goes to the Selectable and its tooltip, the stack is
                // adjusted, then the pair is recorded. This block sets CurrentlyHoveredSelectable
                // to selectable, so the change block below is skipped in the same call.
                if (CurrentlyHoveredSelectable == null)
                {
                    selectable.OnPointerEnter(PointerEventData);
                    VMFixedTooltip newTooltip = selectable.GetComponent<VMFixedTooltip>();
                    if (newTooltip)
                    {
                        newTooltip.OnPointerEnter(PointerEventData);

                        if (TooltipStack.Any())
                        {
                            KeyValuePair<Selectable, VMFixedTooltip> last = TooltipStack.Last();
                            if (!newTooltip.transform.IsChildOf(last.Value.transform))
                            {
                                last.Value.OnPointerExit(PointerEventData);
                                TooltipStack.Remove(last.Key);
                            }
                        }

                        CurrentlyHoveredSelectable = selectable;
                        
                        if (!TooltipStack.ContainsKey(CurrentlyHoveredSelectable))
                        {
                            TooltipStack.Add(CurrentlyHoveredSelectable, newTooltip);
                        }
                    }

                    CurrentlyHoveredSelectable = selectable;
                }
                
                // Hover moved to another Selectable: the old one gets pointer exit and the new one
                // gets the same enter and stacking steps.
                if (CurrentlyHoveredSelectable != null && selectable != CurrentlyHoveredSelectable)
                {
                    CurrentlyHoveredSelectable.OnPointerExit(PointerEventData);

                    selectable.OnPointerEnter(PointerEventData);
                    VMFixedTooltip newTooltip = selectable.GetComponent<VMFixedTooltip>();
                    if (newTooltip)
                    {
                        newTooltip.OnPointerEnter(PointerEventData);

                        if (TooltipStack.Any())
                        {
                            KeyValuePair<Selectable, VMFixedTooltip> last = TooltipStack.Last();
                            if (!newTooltip.transform.IsChildOf(last.Value.transform))
                            {
                                last.Value.OnPointerExit(PointerEventData);
                                TooltipStack.Remove(CurrentlyHoveredSelectable);
                            }
                        }

                        CurrentlyHoveredSelectable = selectable;
                        
                        if (!TooltipStack.ContainsKey(CurrentlyHoveredSelectable))
                        {
                            TooltipStack.Add(CurrentlyHoveredSelectable, newTooltip);
                        }
                    }
                    
                    CurrentlyHoveredSelectable = selectable;
                }


                return true;
            }

            return false;
        }
        
        /// <summary>
        /// Centered-mode variant with no tooltip handling. A first hit is only recorded, because
        /// SimulateCenteredCursor selects it through the EventSystem. A changed hit gets exit on
        /// the old Selectable and enter on the new one.
        /// </summary>
        private bool TrySearchForSelectable(RaycastResult result)
        {
            Selectable selectable = GetProperSelectableFromRaycastResult(result);
            if (selectable == null)
                return false;

            if (CurrentlyHoveredSelectable == null)
            {
                CurrentlyHoveredSelectable = selectable;
            }
            
            if (CurrentlyHoveredSelectable != null && selectable != CurrentlyHoveredSelectable)
            {
                CurrentlyHoveredSelectable.OnPointerExit(PointerEventData);
                CurrentlyHoveredSelectable = selectable;
                selectable.OnPointerEnter(PointerEventData);
            }


            return true;
        }
        
        private bool TrySearchForBillboard(RaycastResult result)
        {
            PCUIBillboard billboard = GetProperBillboardFromRaycastResult(result);
            if (billboard == null)
                return false;
            
            // Enter and exit fire only on a change, so hitting the same billboard every frame does
            // not fire OnPointerEnter again.
            if(billboard != LastTargetedBillboard)     // We've found something interesting; we stop.
            {
                if (LastTargetedBillboard != null)
                    LastTargetedBillboard.OnPointerExit(null);
                
                billboard.OnPointerEnter(null);
                LastTargetedBillboard = billboard;
            }

            return true;
        }
        
        private PCUIBillboard GetProperBillboardFromRaycastResult(RaycastResult raycastResult)
        {
            return raycastResult.gameObject.GetComponentInParent<PCUIBillboard>();
        }
        
        /// <summary>
        /// A Selectable counts only when the hit Graphic is its targetGraphic. For a Button whose
        /// target is its background Image, a hit on that Image returns the Button, while a hit on
        /// its child Text returns null.
        /// </summary>
        private Selectable GetProperSelectableFromRaycastResult(RaycastResult raycastResult)
        {
            Selectable selectable = raycastResult.gameObject.GetComponentInParent<Selectable>();
            Graphic graphic = raycastResult.gameObject.GetComponent<Graphic>();
            
            if (selectable != null && selectable.targetGraphic != null && selectable.targetGraphic == graphic)
                return selectable;

            return null;
        }
        
        private VMFixedTooltipView GetFixedTooltipViewFromRaycastResult(RaycastResult raycastResult)
        {
            return raycastResult.gameObject.GetComponentInParent<VMFixedTooltipView>();
        }
        
        /// <summary>
        /// Turning the mode on gives the simulator the centered cursor if no one owns it, so Update
        /// keeps running. It enables the UIGamepadCursor context with AllowSubmit unless that
        /// context is current, and records that in IsContextActivator. It subscribes the click
        /// handler once, by removing it before adding it, and clears the selection so it does not
        /// compete with hover.
        /// </summary>
        private void OnToggleMovingCursorMode()
        {
            IsCursorModeActive = !IsCursorModeActive;
            
            if (IsCursorModeActive)     // We're activating cursor.
            {
                if (!IsCenterCursorActive)
                    ActivateCenteredCursor(gameObject);
                
                if (InputManager.CurrentContext != EInputContext.UIGamepadCursor)
                {
                    InputManager.EnableInputContext(EInputContext.UIGamepadCursor, gameObject);
                    InputManager.EnableSecondaryInputContext(EInputContext.AllowSubmit);
                    IsContextActivator = true;
                }
                
                InputManager.UISubmitButtonDown -= ClickOnHoveredSelectable;
                InputManager.UISubmitButtonDown += ClickOnHoveredSelectable;

                EventSystem.current.SetSelectedGameObject(null);
            }

            // Turning the mode off releases the input contexts only if this toggle enabled them.
            // DeactivateCenteredCursor(gameObject) ends the centered cursor only when the
            // simulator owns it, so another owner keeps it running. Any open tooltips then get
            // pointer exit.
            if (!IsCursorModeActive)     // We're deactivating cursor.
            {
                DisableMovingCursorMode();

                if (IsContextActivator)
                {
                    InputManager.DisableSecondaryInputContext(EInputContext.AllowSubmit);
                    InputManager.DisableInputContext(gameObject);
                    IsContextActivator = false;
                    DeactivateCenteredCursor(gameObject);
                }
                else
                {
                    DeactivateCenteredCursor(gameObject);
                }

                if (!TooltipStack.IsNullOrEmpty())
                {
                    foreach (KeyValuePair<Selectable,VMFixedTooltip> kvp in TooltipStack)
                    {
                        kvp.Value.OnPointerExit(PointerEventData);
                    }
                }
            }
        }

        public void DisableMovingCursorMode()
        {
            // The selection is captured before anything changes so it can be restored later.
            GameObject previousSelectable = EventSystem.current.currentSelectedGameObject;
            
            IsCursorModeActive = false;
            
            PointerEventData.position = new Vector2(Screen.width / 2f, Screen.height / 2f);
            
            GamepadCursor.transform.position = PointerEventData.position;

            InputManager.UISubmitButtonDown -= ClickOnHoveredSelectable;
            
            StartCoroutine(SetPreviousSelectable(previousSelectable));
        }

        private System.Collections.IEnumerator SetPreviousSelectable(GameObject selectable)
        {
            // Waiting until the end of the frame places the restore after this frame's updates.
            // The object is restored only if it is still active.
            yield return new WaitForEndOfFrame();
            
            if(selectable && selectable.activeInHierarchy)
                EventSystem.current.SetSelectedGameObject(selectable);
        }

        /// <summary>
        /// The first activator wins, and later calls are ignored until it deactivates. Without a
        /// joystick the call does nothing.
        /// </summary>
        public void ActivateCenteredCursor(GameObject Activator)
        {
            if(!InputManager.IsJoystick)
                return;
            
            if (CursorActivator == null)
            {
                CursorActivator = Activator;
                
                IsCenterCursorActive = true;
                
                LastTargetedBillboard = null;
                IsDuringBillboardDrag = false;
            }
        }

        public void DeactivateCenteredCursor(GameObject Deactivator)
        {
            // Example: if dialogue A activated the cursor, a call from B is ignored and A's call
            // deactivates it. If the simulator owns the cursor, any caller deactivates it.
            if(!IsCenterCursorActive || (CursorActivator != Deactivator && CursorActivator != gameObject))
                return;
            
            IsCenterCursorActive = false;
            InputManager.SetIsSimulatedCursorOverUIElement(false);

            DisableMovingCursorMode();
            
            CursorActivator = null;
            InputManager.UISubmitButtonDown -= ClickOnHoveredSelectable;

        }
        
        private void SimulateMovingCursor()
        {
            // At full stick deflection the cursor moves 8 pixels per frame, which is 480 px/s at
            // 60 fps. Speed follows the frame rate because deltaTime is not applied.
            var someMultiplier = 8f;
            Vector2 movement = new Vector2(InputManager.GamepadCursorHorizontalAxisRaw, InputManager.GamepadCursorVerticalAxisRaw);
            PointerEventData.position += movement * someMultiplier;
            
            GamepadCursor.transform.position = PointerEventData.position;
            
            EventSystem.current.RaycastAll(PointerEventData, RaycastResults);

            foreach (RaycastResult raycast in RaycastResults)
            {
                if (TrySearchForSelectableOrTooltip(raycast))
                    return;
            }
        }

        private void ClickOnHoveredSelectable()
        {
            // Button and Toggle implement IPointerClickHandler, so clicking the hovered one works
            // like a mouse click.
            if (CurrentlyHoveredSelectable != null && CurrentlyHoveredSelectable is IPointerClickHandler)
            {
                ((IPointerClickHandler) CurrentlyHoveredSelectable).OnPointerClick(PointerEventData);
            }
        }

        // Debug info used for simulation of selectables; IMGUI lays out the labels and re-aligns them when something changes.
        private void OnGUI()
        {
            if(!ShowDebugInfo)
                return;
            
            float labelYPositionAddition = 0; 
            // Each call returns the next 1000x100 rect, 20 px below the previous one, starting at
            // (500, 100).
            Rect GetDebugLabelRect()
            {
                var pos = new Rect(500, 100 + labelYPositionAddition, 1000, 100);
                labelYPositionAddition += 20;

                return pos;
            }
            
            GUI.Label(GetDebugLabelRect(), $"IsCenterCursorActive: {IsCenterCursorActive}");
            GUI.Label(GetDebugLabelRect(), $"IsSimulatedCursorOverUIElement: {InputManager.IsSimulatedCursorOverUIElement}");
            GUI.Label(GetDebugLabelRect(), $"LastTargetedBillboard: {(LastTargetedBillboard == null ? "null!" : LastTargetedBillboard.name)}");
            GUI.Label(GetDebugLabelRect(), $"IsDuringBillboardDrag: {IsDuringBillboardDrag}");
            GUI.Label(GetDebugLabelRect(), $"CurrentlyHoveredSelectable: {(CurrentlyHoveredSelectable == null ? "null" : CurrentlyHoveredSelectable.name)}");
            GUI.Label(GetDebugLabelRect(), $"--- raycasted objects:");

            foreach (var raycast in RaycastResults)
            {
                string selectableName = "null!";
                string billboardName = "null!";
                
                // Mirrors the centered mode's priority: a billboard is looked up only when the hit
                // has no Selectable.
                Selectable selectable = GetProperSelectableFromRaycastResult(raycast);
                if (selectable != null)
                {
                    selectableName = selectable.name;
                }
                else
                {
                    var billboard = GetProperBillboardFromRaycastResult(raycast);
                    
                    if (billboard != null)
                        billboardName = billboard.name;
                }
                
                GUI.Label(GetDebugLabelRect(), $"{raycast.gameObject.name}. Associated selectable: {selectableName}. Associated billboard: {billboardName}");
            }
        }
    }
}
