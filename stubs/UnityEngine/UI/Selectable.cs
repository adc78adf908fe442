// Stand-in for UnityEngine.UI.Selectable (Unity engine), written for this project's stand-in engine.
using System.Collections.Generic;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    /// <summary>
    /// A UI element the player can select and use: whether it can be used now (its own flag and the
    /// canvas groups above it), its hover, press and selection state, and where the selection goes
    /// on a move. The state only picks a tint in Unity, which the stand-in doesn't draw.
    /// </summary>
    public class Selectable : UIBehaviour, IMoveHandler, IPointerDownHandler, IPointerUpHandler, IPointerEnterHandler,
        IPointerExitHandler, ISelectHandler, IDeselectHandler
    {
        private static readonly List<Selectable> ActiveSelectables = new List<Selectable>();

        [SerializeField]
        private Navigation Navigation = new Navigation { mode = Navigation.Mode.Automatic };

        [SerializeField]
        private ColorBlock Colors = ColorBlock.defaultColorBlock;

        [SerializeField]
        private Graphic TargetGraphic;

        [SerializeField]
        private bool Interactable = true;

        protected enum SelectionState
        {
            Normal,
            Highlighted,
            Pressed,
            Selected,
            Disabled
        }

        protected bool isPointerInside { get; private set; }

        protected bool isPointerDown { get; private set; }

        protected bool hasSelection { get; private set; }

        protected SelectionState currentSelectionState =>
            !IsInteractable() ? SelectionState.Disabled
            : isPointerDown ? SelectionState.Pressed
            : hasSelection ? SelectionState.Selected
            : isPointerInside ? SelectionState.Highlighted
            : SelectionState.Normal;

        public Navigation navigation
        {
            get => Navigation;
            set => Navigation = value;
        }

        public ColorBlock colors
        {
            get => Colors;
            set => Colors = value;
        }

        public Graphic targetGraphic
        {
            get => TargetGraphic;
            set => TargetGraphic = value;
        }

        public Image image
        {
            get => TargetGraphic as Image;
            set => TargetGraphic = value;
        }

        /// <summary>
        /// The own flag; switching it off while selected drops the selection, as in Unity.
        /// </summary>
        public bool interactable
        {
            get => Interactable;
            set
            {
                if (Interactable == value)
                {
                    return;
                }
                Interactable = value;
                if (!value && EventSystem.current != null && EventSystem.current.currentSelectedGameObject == gameObject)
                {
                    EventSystem.current.SetSelectedGameObject(null);
                }
            }
        }

        /// <summary>
        /// Whether the player can use it: its own flag, and no canvas group above (up to one that
        /// ignores its parents) forbidding interaction.
        /// </summary>
        public virtual bool IsInteractable() => Interactable && GroupsAllowInteraction();

        private bool GroupsAllowInteraction()
        {
            for (var t = transform; t != null; t = t.parent)
            {
                bool stop = false;
                foreach (var group in t.GetComponents<CanvasGroup>())
                {
                    if (group.enabled && !group.interactable)
                    {
                        return false;
                    }
                    stop |= group.enabled && group.ignoreParentGroups;
                }
                if (stop)
                {
                    return true;
                }
            }
            return true;
        }

        /// <summary>
        /// Without a target graphic set, the graphic on the same object is the one it tints and
        /// the pointer hits, as in Unity.
        /// </summary>
        protected override void Awake()
        {
            base.Awake();
            if (TargetGraphic == null)
            {
                TargetGraphic = GetComponent<Graphic>();
            }
        }

        protected override void OnEnable()
        {
            base.OnEnable();
            ActiveSelectables.Add(this);
        }

        protected override void OnDisable()
        {
            isPointerInside = isPointerDown = hasSelection = false;
            ActiveSelectables.Remove(this);
            base.OnDisable();
        }

        #region Selection

        /// <summary>
        /// Makes this the event system's selection, unless a selection change is under way.
        /// </summary>
        public virtual void Select()
        {
            if (EventSystem.current == null || EventSystem.current.alreadySelecting)
            {
                return;
            }
            EventSystem.current.SetSelectedGameObject(gameObject);
        }

        public virtual void OnSelect(BaseEventData eventData) => hasSelection = true;

        public virtual void OnDeselect(BaseEventData eventData) => hasSelection = false;

        #endregion

        #region Pointer

        /// <summary>
        /// A left press selects a usable selectable that takes part in navigation.
        /// </summary>
        public virtual void OnPointerDown(PointerEventData eventData)
        {
            if (eventData.button != PointerEventData.InputButton.Left)
            {
                return;
            }
            isPointerDown = true;
            if (IsInteractable() && Navigation.mode != Navigation.Mode.None && EventSystem.current != null)
            {
                EventSystem.current.SetSelectedGameObject(gameObject, eventData);
            }
        }

        public virtual void OnPointerUp(PointerEventData eventData)
        {
            if (eventData.button == PointerEventData.InputButton.Left)
            {
                isPointerDown = false;
            }
        }

        public virtual void OnPointerEnter(PointerEventData eventData) => isPointerInside = true;

        public virtual void OnPointerExit(PointerEventData eventData) => isPointerInside = false;

        #endregion

        #region Navigation

        /// <summary>
        /// Moves the selection to the neighbour in the event's direction, if there is an active one.
        /// </summary>
        public virtual void OnMove(AxisEventData eventData)
        {
            Selectable next = null;
            switch (eventData.moveDir)
            {
                case MoveDirection.Left:
                    next = FindSelectableOnLeft();
                    break;
                case MoveDirection.Right:
                    next = FindSelectableOnRight();
                    break;
                case MoveDirection.Up:
                    next = FindSelectableOnUp();
                    break;
                case MoveDirection.Down:
                    next = FindSelectableOnDown();
                    break;
            }
            if (next != null && next.IsActive())
            {
                eventData.selectedObject = next.gameObject;
            }
        }

        public virtual Selectable FindSelectableOnLeft() =>
            Neighbour(Navigation.selectOnLeft, Navigation.Mode.Horizontal, transform.rotation * Vector3.left);

        public virtual Selectable FindSelectableOnRight() =>
            Neighbour(Navigation.selectOnRight, Navigation.Mode.Horizontal, transform.rotation * Vector3.right);

        public virtual Selectable FindSelectableOnUp() =>
            Neighbour(Navigation.selectOnUp, Navigation.Mode.Vertical, transform.rotation * Vector3.up);

        public virtual Selectable FindSelectableOnDown() =>
            Neighbour(Navigation.selectOnDown, Navigation.Mode.Vertical, transform.rotation * Vector3.down);

        private Selectable Neighbour(Selectable explicitNeighbour, Navigation.Mode axis, Vector3 direction)
        {
            if (Navigation.mode == Navigation.Mode.Explicit)
            {
                return explicitNeighbour;
            }
            return (Navigation.mode & axis) != 0 ? FindSelectable(direction) : null;
        }

        /// <summary>
        /// The usable selectable that lies most nearly ahead in the world direction, from the point
        /// of this one's rectangle edge that faces that way: the one with the greatest distance
        /// ahead divided by the squared distance.
        /// </summary>
        private Selectable FindSelectable(Vector3 direction)
        {
            direction = direction.normalized;
            var localDirection = Quaternion.Inverse(transform.rotation) * direction;
            var origin = transform.TransformPoint(EdgePoint(transform as RectTransform, localDirection));
            float bestScore = 0f;
            Selectable best = null;
            foreach (var candidate in ActiveSelectables)
            {
                if (candidate == this || !candidate.IsInteractable() || candidate.Navigation.mode == Navigation.Mode.None)
                {
                    continue;
                }
                var candidateRect = candidate.transform as RectTransform;
                var center = candidateRect != null ? (Vector3)candidateRect.rect.center : Vector3.zero;
                var toCandidate = candidate.transform.TransformPoint(center) - origin;
                float ahead = Vector3.Dot(direction, toCandidate);
                if (ahead <= 0f)
                {
                    continue;
                }
                float score = ahead / toCandidate.sqrMagnitude;
                if (score > bestScore)
                {
                    bestScore = score;
                    best = candidate;
                }
            }
            return best;
        }

        private static Vector3 EdgePoint(RectTransform rect, Vector2 direction)
        {
            if (rect == null)
            {
                return Vector3.zero;
            }
            if (direction != Vector2.zero)
            {
                direction /= Mathf.Max(Mathf.Abs(direction.x), Mathf.Abs(direction.y));
            }
            var r = rect.rect;
            return r.center + Vector2.Scale(r.size, direction * 0.5f);
        }

        #endregion
    }
}
