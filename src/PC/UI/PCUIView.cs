/*
 * Base MonoBehaviour for UI panels: Show and Hide toggle the GameObject and the IsShown flag, push
 * or pop an input context on the optional input manager when configured, and raise the shown and
 * hidden events. Pointer enter and exit keep a hover flag that subclasses read to hide on
 * background clicks. The Populate helpers treat a list as a pool, reusing existing elements,
 * creating more through the injected factory only when the source has more items, and deactivating
 * the surplus. OnDestroy releases the input context so a destroyed view does not leave it
 * registered.
 */
using PC.PCInput;
using System.Linq;
using UnityEngine.EventSystems;

namespace PC.UI
{
    public class PCUIView : UnityEngine.MonoBehaviour, IPointerEnterHandler, IPointerExitHandler
    {
        /// <summary>
        /// Set by Show and cleared by Hide; Hide releases the input context only when this was
        /// true.
        /// </summary>
        [UnityEngine.HideInInspector] public bool IsShown;

        /// <summary>
        /// Set on every Show and never cleared in this class, unlike IsShown.
        /// </summary>
        [System.NonSerialized, UnityEngine.HideInInspector]
        public bool WasShowAtLeastOnce;                                                         // To handle event with play position

        #pragma warning disable                                                                 // Warnings about Property read
        public bool IsHovered
        {
            get { return ThisViewIsHovered; }
        }                                                                                       // This view is being hovered

        [UnityEngine.HideInInspector] public event System.Action<PCUIView> OnPointerExitAction;
        [UnityEngine.HideInInspector] public System.Action<PCUIView> OnPointerEnterAction;
        public event System.Action EventViewShown;
        public event System.Action EventViewHidden;
        [UnityEngine.HideInInspector] public System.Action EventViewEnabled;
        [UnityEngine.HideInInspector] public System.Action EventViewDisabled;
        [UnityEngine.HideInInspector] public System.Action EventClearCallbacks;
        #pragma warning restore

        [UnityEngine.SerializeField] protected bool ActivatesInputContext;                      // UIView activates new input context
        [UnityEngine.SerializeField] protected EInputContext ActivatedInputContext = EInputContext.UI;

        /// <summary>
        /// Optional binding: Show, Hide and OnDestroy skip all input-context work when it is null.
        /// </summary>
        [Zenject.InjectOptional] private IInputManager InputManager;

        protected bool ThisViewIsHovered;

        [Zenject.Inject] protected VM.GenericMonoFactory Factory;

        // Usefull to fix delayed frame bug
        [UnityEngine.HideInInspector] public int InitializedAtFrame = -1;

        /// <summary>
        /// -1 means not initialized; any frame number of zero or above counts, and nothing in this
        /// class sets it.
        /// </summary>
        public bool WasInitialized()
        {
            return InitializedAtFrame >= 0;
        }

        [field: UnityEngine.SerializeField]
        public bool CanNotBeHiddenAnytime { get; private set; } = false;                        // This view is opened in entirely in onboarding, for example
        public bool CanBeHiddenOnCancel => HideOnEscape;                                        // Buttons such as Esc, Guide Toggle or Guide Toggle Hold

        [UnityEngine.HeaderAttribute("Hide Functions")]
        [UnityEngine.SerializeField] protected bool HideOnEscape = false;
        [UnityEngine.SerializeField] protected bool HideOnBackgroundClick = false;

        public void InvokeEventViewHidden()
        {
            EventViewHidden?.Invoke();
        }

        public virtual void Show()
        {
            WasShowAtLeastOnce = true;

            gameObject.gameObject.TrySetActive(true);

            // The check only avoids a redundant write; Show still runs fully on an already shown
            // view, so the input context is enabled again and EventViewShown fires again.
            if (!IsShown)
            {
                IsShown = true;
            }

            // Activates massive ui view // All interaction of all menus
            if (ActivatesInputContext && InputManager != null)
            {
                // The GameObject is passed as the owner so Hide and OnDestroy can remove the same
                // context by object.
                InputManager.EnableInputContext(ActivatedInputContext, gameObject);
            }

            EventViewShown?.Invoke();
        }

        public virtual void OnEnable()
        {
            EventViewEnabled?.Invoke();
        }

        protected virtual void OnDisable()
        {
            EventViewDisabled?.Invoke();
        }

        public virtual void Hide()
        {
            // The object is deactivated even when IsShown is already false, and EventViewHidden
            // fires either way.
            gameObject.gameObject.TrySetActive(false);

            if (IsShown)
            {
                IsShown = false;

                if (ActivatesInputContext && InputManager != null)
                {
                    // Disables only when an entry owned by this GameObject is still on the context
                    // stack.
                    if (InputManager.ContextStack.Exists(kvp => kvp.Value == gameObject))
                    {
                        InputManager.DisableInputContext(gameObject);
                    }
                }
            }

            // Reset here so a hidden view does not keep reporting IsHovered.
            ThisViewIsHovered = false;
            EventViewHidden?.Invoke();
        }

        // Both methods are normally called by the UI Pointer Handler // So we manually have to implement it to work fine.
        public virtual void OnPointerEnter(PointerEventData eventData)
        {
            // The action runs before the flag is set, so handlers still see the previous hover
            // state.
            OnPointerEnterAction?.Invoke(this);
            ThisViewIsHovered = true;
        }

        public virtual void OnPointerExit(PointerEventData eventData)
        {
            OnPointerExitAction?.Invoke(this);
            ThisViewIsHovered = false;
        }

        public virtual void ResetView()
        {
        }

        // Population Utils

        protected void Deactivate<T>(System.Collections.Generic.List<T> list, int index) where T : UnityEngine.MonoBehaviour
        {
            // Turns off every element from index to the end; index is the count already in use, so
            // index 2 on a five-item list turns off items 2, 3 and 4.
            while (index < list.Count)
            {
                T x = list[index];

                if (x.gameObject.activeSelf)
                {
                    x.gameObject.SetActive(false);
                }

                index++;
            }
        }

        // Fixed Order * Deactivate using Values
        protected void Deactivate<T1, T2>(System.Collections.Generic.Dictionary<T1, T2> dictionary, int index) where T2 : UnityEngine.MonoBehaviour
        {
            // Positions follow the dictionary's enumeration order, and ElementAt enumerates the
            // values again for each index.
            while (index < dictionary.Count)
            {
                T2 x = dictionary.Values.ElementAt(index);

                if (x.gameObject.activeSelf)
                {
                    x.gameObject.SetActive(false);
                }

                index++;
            }
        }

        /// <summary>
        /// Reuses toList as a pool: with 3 pooled items and 5 inputs, items 0 to 2 are reused and
        /// two new ones are created under root and appended; with 2 inputs, items 2 onward are
        /// deactivated. The same list is returned.
        /// </summary>
        public System.Collections.Generic.List<T> Populate<T, Y>(T prefab, UnityEngine.RectTransform root, System.Collections.Generic.IEnumerable<Y> fromList, System.Collections.Generic.List<T> toList, System.Action<T, Y> setup) where T : PCUIView
        {
            int index = 0;
            T element = default;

            foreach(Y y in fromList)
            {
                if (index < toList.Count)
                {
                    element = toList[index];
                }
                else                                                
                {
                    // Created only when the pool runs out; appending it lets the next call reuse
                    // it.
                    element = Factory.Create<T>(prefab, root);
                    toList.Add(element);
                }

                // Shown before setup, so setup runs on an active view with IsShown set.
                element.Show();
                setup(element, y);
                index++;
            }

            Deactivate(toList, index);

            return toList;
        }

        public System.Collections.Generic.List<T> GameObjectPopulate<T, Y>(T prefab, UnityEngine.RectTransform root, System.Collections.Generic.IEnumerable<Y> fromList, System.Collections.Generic.List<T> toList, System.Action<T, Y> setup) where T : UnityEngine.MonoBehaviour
        {
            int index = 0;
            // The prefab itself joins the pool, so when toList starts empty the first item fills
            // the prefab instance instead of a clone.
            if (!toList.Contains(prefab)) { toList.Add(prefab); }
            T element = default;

            foreach (Y y in fromList)
            {
                if (index < toList.Count)
                {
                    element = toList[index];
                }
                else                                                
                {
                    element = Factory.Create<T>(prefab, root);
                    toList.Add(element);
                }

                element.gameObject.TrySetActive(true);
                setup(element, y);
                index++;
            }

            // Turns off the unused tail of the pool, matching Deactivate.
            while (index < toList.Count)
            {
                T x = toList[index];

                if (x.gameObject.activeSelf)
                {
                    x.gameObject.SetActive(false);
                }

                index++;
            }

            return toList;
        }

        /// <summary>
        /// Like Populate but driven by a count instead of a source sequence; setup receives only
        /// the element.
        /// </summary>
        public System.Collections.Generic.List<T> PopulateWithoutSetup<T>(T prefab, UnityEngine.RectTransform root, int count, System.Collections.Generic.List<T> toList, System.Action<T> setup) where T : PCUIView
        {
            int index = 0;
            T element = default;

            while (index < count)
            {
                if (index < toList.Count)
                {
                    element = toList[index];
                }
                else                                                
                {
                    element = Factory.Create<T>(prefab, root);
                    toList.Add(element);
                }

                element.Show();
                setup(element);
                index++;
            }

            Deactivate(toList, index);
            return toList;
        }

        // Callback Unbinding //

        protected virtual void OnDestroy()
        {
            // Disables by owner regardless of IsShown, so the context is released even if Hide was
            // never called.
            if (ActivatesInputContext && InputManager != null)
            {
                InputManager.DisableInputContext(gameObject);
            }
        }

        protected virtual void CallPanelToggleEventInTelemetry(string panelName, bool toggleOn, PCTimeManager timeManager = null, PCTelemetryManager telemetryManager = null)
        {
            // Does nothing without a telemetry manager or before its host is initialized; a
            // missing time manager logs tick 0.
            if (telemetryManager)
            {
                if (!telemetryManager.HostIsInitialized) return;
                System.Tuple<decimal, string, bool, int> eventLog = new System.Tuple<decimal, string, bool, int>(telemetryManager.Telemetry_Daytime, panelName, toggleOn, timeManager ? timeManager.GameCurrentTick: 0);
                telemetryManager.TrySetEvent("panel_toggled", eventLog);
            }
        }
    }
}
