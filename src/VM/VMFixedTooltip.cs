using System;
using UnityEngine;
using UnityEngine.EventSystems;

namespace VM
{
    /// <summary>
    /// A tooltip of a UI element, shown when the pointer enters the element or when code shows it,
    /// and hidden on exit or when code hides it. While shown, its panel (a child
    /// <see cref="VMFixedTooltipView"/>) is open whenever the content is not empty. The content is
    /// copied into the panel from the content prefab when first needed.
    /// </summary>
    public class VMFixedTooltip : MonoBehaviour, IFixedTooltip, IPointerEnterHandler, IPointerExitHandler
    {
        /// <summary>
        /// Hover tooltips are shown only while this is on; the player can switch them off.
        /// </summary>
        public static bool TooltipsEnabled = true;

        [SerializeField] private VMFixedTooltipContent ContentPrefab;
        [SerializeField] private VMFixedTooltipView View;
        [SerializeField] private ETooltipType TooltipType = ETooltipType.Simple;
        [SerializeField] private bool IsNestable;
        [SerializeField] private bool IsVisible = true;

        [Zenject.InjectOptional] private GenericMonoFactory Factory;

        private VMFixedTooltipContent ContentInstance;
        private string Text;
        private Action OnShowAction;
        private Action OnHideAction;

        /// <summary>
        /// Raised each time the tooltip is hidden.
        /// </summary>
        public event Action OnHide;

        public ETooltipType Type => TooltipType;
        public bool IsShown { get; private set; }
        internal Transform ViewTransform => View ? View.transform : null;

        /// <summary>
        /// Whether the content may hold tooltips of its own, which then open without closing this
        /// one; such a tooltip's panel is a <see cref="VMNestableTooltipView"/>.
        /// </summary>
        public bool TooltipIsNestable
        {
            get => IsNestable;
            set
            {
                IsNestable = value;
                if (View)
                {
                    MatchViewToNestability();
                }
            }
        }

        private void Awake()
        {
            if (View)
            {
                MatchViewToNestability();
                View.Close();
            }
        }

        private void LateUpdate()
        {
            if (IsShown)
            {
                UpdatePanel();
            }
        }

        private void OnDisable()
        {
            if (IsShown)
            {
                HideTooltip();
            }
        }

        #region Content

        /// <summary>
        /// The content, copied into the panel from the content prefab on first use (injected through
        /// the tooltip's factory, or the tooltip controller's where the tooltip was not injected),
        /// or the one the panel holds when there is no prefab; null when there is none.
        /// </summary>
        public VMFixedTooltipContent Content()
        {
            if (ContentInstance)
            {
                return ContentInstance;
            }
            var view = GetOrCreateView();
            ContentInstance = ContentPrefab
                ? Factory != null ? Factory.Create(ContentPrefab, view.transform) : VMFixedTooltipController.Get().CreateContent(ContentPrefab, view.transform)
                : view.GetComponentInChildren<VMFixedTooltipContent>(true);
            if (!ContentInstance)
            {
                ContentInstance = null;
                return null;
            }
            ContentInstance.gameObject.SetActive(true);
            if (Text != null)
            {
                ContentInstance.SetText(Text);
            }
            return ContentInstance;
        }

        public T Content<T>() where T : VMFixedTooltipContent
        {
            var content = Content();
            return content ? content.GetComponent<T>() : null;
        }

        public VMFixedTooltipContent GetContentPrefab() => ContentPrefab;

        /// <summary>
        /// Shows another content from now on; the former copy is destroyed.
        /// </summary>
        public void SetContentPrefab(VMFixedTooltipContent contentPrefab)
        {
            if (ContentPrefab == contentPrefab && ContentInstance)
            {
                return;
            }
            if (ContentInstance)
            {
                Destroy(ContentInstance.gameObject);
            }
            ContentInstance = null;
            ContentPrefab = contentPrefab;
        }

        /// <summary>
        /// Sets the tooltip's own text (see <see cref="VMFixedTooltipContent.SetText"/>), also for
        /// a content made later.
        /// </summary>
        public void SetText(string text)
        {
            Text = text;
            var content = Content();
            if (content)
            {
                content.SetText(text);
            }
        }

        /// <summary>
        /// Brings the shown panel up to date with its content now rather than at the end of the
        /// frame: open if there is something to show, closed if not.
        /// </summary>
        public void SetTextInGame()
        {
            if (IsShown)
            {
                UpdatePanel();
            }
        }

        /// <summary>
        /// Called when the tooltip is shown and when it is hidden.
        /// </summary>
        public void SetActions(Action onShow, Action onHide)
        {
            OnShowAction = onShow;
            OnHideAction = onHide;
        }

        #endregion

        #region Showing

        /// <summary>
        /// A tooltip made invisible is never shown; making a shown one invisible hides it.
        /// </summary>
        public void SetTooltipVisibility(bool visible)
        {
            IsVisible = visible;
            if (!visible && IsShown)
            {
                HideTooltip();
            }
        }

        /// <summary>
        /// Shows the tooltip from code, whatever the pointer does, unless such tooltips are blocked
        /// (see <see cref="VMFixedTooltipController.ToggleBlockSpecialTooltips"/>); at the event's
        /// pointer, or at the cursor.
        /// </summary>
        public void ShowTooltip(BaseEventData eventData = null)
        {
            VMFixedTooltipController.Get().ShowSpecialTooltip(this, (eventData as PointerEventData)?.position);
        }

        public void HideTooltip()
        {
            VMFixedTooltipController.Get().HideTooltip(this);
        }

        public void OnPointerEnter(PointerEventData eventData)
        {
            if (TooltipsEnabled && isActiveAndEnabled)
            {
                VMFixedTooltipController.Get().ShowHoverTooltip(this);
            }
        }

        public void OnPointerExit(PointerEventData eventData)
        {
            VMFixedTooltipController.Get().HideHoverTooltip(this);
        }

        /// <summary>
        /// Shows the tooltip with its panel at the position; false when it can't be shown now.
        /// </summary>
        internal bool Open(Vector3 position)
        {
            if (!IsVisible || !isActiveAndEnabled)
            {
                return false;
            }
            IsShown = true;
            GetOrCreateView().transform.position = position;
            UpdatePanel();
            OnShowAction?.Invoke();
            return true;
        }

        internal void Close()
        {
            if (!IsShown)
            {
                return;
            }
            IsShown = false;
            if (View)
            {
                View.Close();
            }
            OnHideAction?.Invoke();
            OnHide?.Invoke();
        }

        private void UpdatePanel()
        {
            var content = Content();
            if (content && !content.IsEmpty())
            {
                View.Open();
            }
            else
            {
                View.Close();
            }
        }

        #endregion

        #region View

        private VMFixedTooltipView GetOrCreateView()
        {
            if (!View)
            {
                View = CreateView(IsNestable);
            }
            return View;
        }

        private VMFixedTooltipView CreateView(bool nestable)
        {
            var viewObject = new GameObject(nestable ? nameof(VMNestableTooltipView) : nameof(VMFixedTooltipView), typeof(RectTransform));
            viewObject.transform.SetParent(transform, false);
            viewObject.SetActive(false);
            return nestable ? viewObject.AddComponent<VMNestableTooltipView>() : viewObject.AddComponent<VMFixedTooltipView>();
        }

        /// <summary>
        /// Moves the panel's children into a new panel of the other kind when the panel doesn't
        /// match <see cref="TooltipIsNestable"/>.
        /// </summary>
        private void MatchViewToNestability()
        {
            if (View is VMNestableTooltipView == IsNestable)
            {
                return;
            }
            var oldView = View;
            View = CreateView(IsNestable);
            View.transform.position = oldView.transform.position;
            while (oldView.transform.childCount > 0)
            {
                oldView.transform.GetChild(0).SetParent(View.transform, false);
            }
            if (oldView.IsOpen)
            {
                View.Open();
            }
            Destroy(oldView.gameObject);
        }

        #endregion
    }
}
