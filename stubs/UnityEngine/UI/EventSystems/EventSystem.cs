// Stand-in for UnityEngine.EventSystems.EventSystem (Unity engine) and the part of its input module
// that a player's pointer and keys drive, written for this project's stand-in engine.
using System.Collections.Generic;
using System.Linq;
using UnityEngine.UI;

namespace UnityEngine.EventSystems
{
    /// <summary>
    /// Holds the selected object and sends pointer, selection and navigation events. The host plays
    /// the player through <see cref="Click"/>, <see cref="Hover"/>, <see cref="BeginDrag"/>,
    /// <see cref="Submit"/>, <see cref="Move"/> and <see cref="PointerAt"/>.
    /// </summary>
    public class EventSystem : UIBehaviour
    {
        private static readonly List<EventSystem> Systems = new List<EventSystem>();

        [System.NonSerialized]
        private GameObject CurrentSelected;

        [System.NonSerialized]
        private bool SelectionGuard;

        [System.NonSerialized]
        private PointerEventData Pointer;

        [System.NonSerialized]
        private GameObject Pressed;

        [System.NonSerialized]
        private GameObject Dragged;

        /// <summary>
        /// The first enabled event system.
        /// </summary>
        public static EventSystem current => Systems.Count > 0 ? Systems[0] : null;

        public GameObject currentSelectedGameObject => CurrentSelected;

        /// <summary>
        /// True while a selection change is sending its deselect and select events.
        /// </summary>
        public bool alreadySelecting => SelectionGuard;

        /// <summary>
        /// Whether the application has the focus; the stand-in's console host always has it.
        /// </summary>
        public bool isFocused => true;

        protected override void OnEnable()
        {
            base.OnEnable();
            Systems.Add(this);
        }

        protected override void OnDisable()
        {
            Systems.Remove(this);
            base.OnDisable();
        }

        #region Selection

        public void SetSelectedGameObject(GameObject selected) => SetSelectedGameObject(selected, new BaseEventData(this));

        /// <summary>
        /// Sends OnDeselect to the old selection and OnSelect to the new one. A change asked for
        /// while one is under way is refused with an error, as in Unity.
        /// </summary>
        public void SetSelectedGameObject(GameObject selected, BaseEventData pointer)
        {
            if (SelectionGuard)
            {
                Debug.LogError($"Attempting to select {selected} while already selecting an object.");
                return;
            }
            SelectionGuard = true;
            try
            {
                if (selected == CurrentSelected)
                {
                    return;
                }
                ExecuteEvents.Execute(CurrentSelected, pointer, ExecuteEvents.deselectHandler);
                CurrentSelected = selected;
                ExecuteEvents.Execute(CurrentSelected, pointer, ExecuteEvents.selectHandler);
            }
            finally
            {
                SelectionGuard = false;
            }
        }

        #endregion

        #region Raycasts

        /// <summary>
        /// Every raycast target under the event's position, the topmost first: canvases by sorting
        /// order, and within a canvas later objects in the hierarchy over earlier ones.
        /// </summary>
        public void RaycastAll(PointerEventData eventData, List<RaycastResult> raycastResults)
        {
            raycastResults.Clear();
            var hits = new List<(Graphic Graphic, int Order, int Index)>();
            int index = 0;
            foreach (var canvas in FindObjectsOfType<Canvas>().Where(c => c.isRootCanvas))
            {
                canvas.PlaceOnScreen();
                CollectHits(canvas.transform, eventData.position, canvas.sortingOrder, canvas, canvas, true, hits, ref index);
            }
            foreach (var hit in hits.OrderByDescending(h => h.Order).ThenByDescending(h => h.Index))
            {
                raycastResults.Add(new RaycastResult { gameObject = hit.Graphic.gameObject });
            }
        }

        /// <summary>
        /// Walks the canvas tree in draw order. A disabled canvas hides its subtree; a canvas whose
        /// raycaster is disabled isn't hit (one without a raycaster is, since the stand-in scene is
        /// built without them); a canvas group that doesn't block raycasts lets them through.
        /// </summary>
        private static void CollectHits(Transform node, Vector2 point, int order, Canvas root, Canvas canvas, bool blocks,
            List<(Graphic, int, int)> hits, ref int index)
        {
            if (!node.gameObject.activeInHierarchy)
            {
                return;
            }
            var ownCanvas = node.GetComponent<Canvas>();
            if (ownCanvas != null)
            {
                if (!ownCanvas.enabled)
                {
                    return;
                }
                canvas = ownCanvas;
                if (ownCanvas.overrideSorting)
                {
                    order = ownCanvas.sortingOrder;
                }
            }
            foreach (var group in node.GetComponents<CanvasGroup>())
            {
                if (group.enabled)
                {
                    blocks = group.ignoreParentGroups ? group.blocksRaycasts : blocks && group.blocksRaycasts;
                }
            }
            var raycaster = canvas.GetComponent<GraphicRaycaster>();
            bool raycast = raycaster == null || raycaster.enabled;
            foreach (var graphic in node.GetComponents<Graphic>())
            {
                index++;
                if (blocks && raycast && graphic.enabled && graphic.raycastTarget && ScreenContains(graphic.rectTransform, root, point))
                {
                    hits.Add((graphic, order, index));
                }
            }
            foreach (Transform child in node)
            {
                CollectHits(child, point, order, root, canvas, blocks, hits, ref index);
            }
        }

        /// <summary>
        /// Whether the point lies within the rectangle's four screen corners (on the same side of
        /// each edge, whichever way round the corners go); an empty rectangle holds no point.
        /// </summary>
        private static bool ScreenContains(RectTransform rect, Canvas canvas, Vector2 point)
        {
            if (rect.rect.width <= 0f || rect.rect.height <= 0f)
            {
                return false;
            }
            var corners = RectTransformUtility.ScreenCorners(rect, canvas);
            bool left = false, right = false;
            for (int i = 0; i < 4; i++)
            {
                var a = corners[i];
                var b = corners[(i + 1) % 4];
                float side = (b.x - a.x) * (point.y - a.y) - (b.y - a.y) * (point.x - a.x);
                left |= side > 0f;
                right |= side < 0f;
            }
            return !(left && right);
        }

        #endregion

        #region Player

        /// <summary>
        /// The topmost raycast target under a screen point, or null.
        /// </summary>
        public GameObject PointerAt(Vector2 screenPoint)
        {
            var results = new List<RaycastResult>();
            RaycastAll(new PointerEventData(this) { position = screenPoint }, results);
            return results.Count > 0 ? results[0].gameObject : null;
        }

        /// <summary>
        /// Moves the pointer (and the mouse) onto the middle of the target: exit to what it leaves
        /// and enter to what it reaches, on each object between the target and the one they share.
        /// </summary>
        public void Hover(GameObject target)
        {
            var pointer = PointerData();
            if (target != null)
            {
                pointer.position = RectTransformUtility.ScreenCenter(target);
                Input.mousePosition = pointer.position;
            }
            Enter(target);
        }

        /// <summary>
        /// Exit to what the pointer leaves and enter to what it reaches, where the pointer is.
        /// </summary>
        private void Enter(GameObject target)
        {
            var pointer = PointerData();
            if (pointer.pointerEnter == target)
            {
                return;
            }
            var shared = Shared(pointer.pointerEnter, target);
            if (pointer.pointerEnter != null)
            {
                for (var t = pointer.pointerEnter.transform; t != null && t != shared; t = t.parent)
                {
                    ExecuteEvents.Execute(t.gameObject, pointer, ExecuteEvents.pointerExitHandler);
                }
            }
            pointer.pointerEnter = target;
            if (target != null)
            {
                for (var t = target.transform; t != null && t != shared; t = t.parent)
                {
                    ExecuteEvents.Execute(t.gameObject, pointer, ExecuteEvents.pointerEnterHandler);
                }
            }
        }

        /// <summary>
        /// A left click on the target as the input module makes it: the pointer enters, the selection
        /// is dropped if the press lands outside it, pointer-down goes to the first handler up the
        /// hierarchy, then pointer-up to that object and a click if it also handles the click.
        /// </summary>
        public void Click(GameObject target)
        {
            Hover(target);
            var pointer = PointerData();
            pointer.button = PointerEventData.InputButton.Left;
            if (ExecuteEvents.GetEventHandler<ISelectHandler>(target) != CurrentSelected)
            {
                SetSelectedGameObject(null, pointer);
            }
            var pressed = ExecuteEvents.ExecuteHierarchy(target, pointer, ExecuteEvents.pointerDownHandler);
            if (pressed == null)
            {
                pressed = ExecuteEvents.GetEventHandler<IPointerClickHandler>(target);
            }
            ExecuteEvents.Execute(pressed, pointer, ExecuteEvents.pointerUpHandler);
            if (pressed != null && pressed == ExecuteEvents.GetEventHandler<IPointerClickHandler>(target))
            {
                ExecuteEvents.Execute(pressed, pointer, ExecuteEvents.pointerClickHandler);
            }
        }

        /// <summary>
        /// A left-button drag from the target as the input module makes it: the pointer enters it,
        /// pointer-down and begin-drag go to the first handlers up its parents.
        /// </summary>
        public void BeginDrag(GameObject target)
        {
            Hover(target);
            var pointer = PointerData();
            pointer.button = PointerEventData.InputButton.Left;
            Pressed = ExecuteEvents.ExecuteHierarchy(target, pointer, ExecuteEvents.pointerDownHandler);
            Dragged = ExecuteEvents.ExecuteHierarchy(target, pointer, ExecuteEvents.beginDragHandler);
        }

        /// <summary>
        /// The dragging pointer moved to a screen point: exit and enter as it passes over objects,
        /// then OnDrag to the object dragged.
        /// </summary>
        public void DragTo(Vector2 screenPoint)
        {
            var pointer = PointerData();
            pointer.position = screenPoint;
            Enter(PointerAt(screenPoint));
            ExecuteEvents.Execute(Dragged, pointer, ExecuteEvents.dragHandler);
        }

        /// <summary>
        /// The button let go: pointer-up to the object pressed, end-drag to the object dragged.
        /// </summary>
        public void EndDrag()
        {
            var pointer = PointerData();
            ExecuteEvents.Execute(Pressed, pointer, ExecuteEvents.pointerUpHandler);
            ExecuteEvents.Execute(Dragged, pointer, ExecuteEvents.endDragHandler);
            Pressed = null;
            Dragged = null;
        }

        /// <summary>
        /// The submit key: OnSubmit to the selected object.
        /// </summary>
        public void Submit()
        {
            if (CurrentSelected != null)
            {
                ExecuteEvents.Execute(CurrentSelected, new BaseEventData(this), ExecuteEvents.submitHandler);
            }
        }

        /// <summary>
        /// A navigation key: OnMove to the selected object, which picks the next selection.
        /// </summary>
        public void Move(MoveDirection direction)
        {
            if (CurrentSelected != null)
            {
                ExecuteEvents.Execute(CurrentSelected, new AxisEventData(this) { moveDir = direction }, ExecuteEvents.moveHandler);
            }
        }

        private PointerEventData PointerData()
        {
            if (Pointer == null)
            {
                Pointer = new PointerEventData(this) { position = Input.mousePosition };
            }
            return Pointer;
        }

        private static Transform Shared(GameObject a, GameObject b)
        {
            if (a == null || b == null)
            {
                return null;
            }
            for (var t = a.transform; t != null; t = t.parent)
            {
                if (b.transform.IsChildOf(t))
                {
                    return t;
                }
            }
            return null;
        }

        #endregion
    }
}
