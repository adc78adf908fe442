// Stand-in for UnityEngine.Transform (Unity engine): the hierarchy and local/world placement.
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public enum Space
    {
        World = 0,
        Self = 1
    }

    /// <summary>
    /// Position, rotation and scale of an object, its parent and its ordered children.
    /// </summary>
    public class Transform : Component, IEnumerable
    {
        internal readonly List<Transform> Children = new List<Transform>();
        private Transform Parent;
        private Vector3 LocalPosition;

        public Quaternion localRotation { get; set; } = Quaternion.identity;

        public Vector3 localScale { get; set; } = Vector3.one;

        /// <summary>
        /// Never set by this stub, while Unity sets hasChanged to true whenever position, rotation
        /// or scale changes.
        /// </summary>
        public bool hasChanged { get; set; }

        public virtual Vector3 localPosition
        {
            get => LocalPosition;
            set => LocalPosition = value;
        }

        #region Placement

        public Vector3 position
        {
            get => Parent == null ? localPosition : Parent.TransformPoint(localPosition);
            set => localPosition = Parent == null ? value : Parent.InverseTransformPoint(value);
        }

        public Quaternion rotation
        {
            get => Parent == null ? localRotation : Parent.rotation * localRotation;
            set => localRotation = Parent == null ? value : Quaternion.Inverse(Parent.rotation) * value;
        }

        public Vector3 eulerAngles
        {
            get => rotation.eulerAngles;
            set => rotation = Quaternion.Euler(value);
        }

        public Vector3 localEulerAngles
        {
            get => localRotation.eulerAngles;
            set => localRotation = Quaternion.Euler(value);
        }

        /// <summary>
        /// Multiplies scales per axis and ignores rotation. Unity derives lossyScale from the world
        /// matrix, so under a rotated parent with non-uniform scale the two differ.
        /// </summary>
        public Vector3 lossyScale => Parent == null ? localScale : Vector3.Scale(Parent.lossyScale, localScale);

        public Vector3 forward
        {
            get => rotation * Vector3.forward;
            set => rotation = Quaternion.LookRotation(value);
        }

        public Vector3 right
        {
            get => rotation * Vector3.right;
            set => rotation = Quaternion.FromToRotation(Vector3.right, value);
        }

        public Vector3 up
        {
            get => rotation * Vector3.up;
            set => rotation = Quaternion.FromToRotation(Vector3.up, value);
        }

        public Matrix4x4 localToWorldMatrix =>
            Parent == null ? Matrix4x4.TRS(localPosition, localRotation, localScale) : Parent.localToWorldMatrix * Matrix4x4.TRS(localPosition, localRotation, localScale);

        public Matrix4x4 worldToLocalMatrix => localToWorldMatrix.inverse;

        public Vector3 TransformPoint(Vector3 point)
        {
            var inParent = localRotation * Vector3.Scale(localScale, point) + localPosition;
            return Parent == null ? inParent : Parent.TransformPoint(inParent);
        }

        public Vector3 InverseTransformPoint(Vector3 point)
        {
            var inParent = Parent == null ? point : Parent.InverseTransformPoint(point);
            return DivideScale(Quaternion.Inverse(localRotation) * (inParent - localPosition));
        }

        public Vector3 TransformDirection(Vector3 direction) => rotation * direction;

        public Vector3 InverseTransformDirection(Vector3 direction) => Quaternion.Inverse(rotation) * direction;

        public Vector3 TransformVector(Vector3 vector) => TransformPoint(vector) - TransformPoint(Vector3.zero);

        public Vector3 InverseTransformVector(Vector3 vector) => InverseTransformPoint(vector) - InverseTransformPoint(Vector3.zero);

        private Vector3 DivideScale(Vector3 v) =>
            new Vector3(localScale.x == 0 ? 0 : v.x / localScale.x, localScale.y == 0 ? 0 : v.y / localScale.y, localScale.z == 0 ? 0 : v.z / localScale.z);

        public void SetPositionAndRotation(Vector3 position, Quaternion rotation)
        {
            this.position = position;
            this.rotation = rotation;
        }

        public void SetLocalPositionAndRotation(Vector3 localPosition, Quaternion localRotation)
        {
            this.localPosition = localPosition;
            this.localRotation = localRotation;
        }

        public void Translate(Vector3 translation) => Translate(translation, Space.Self);

        public void Translate(Vector3 translation, Space relativeTo) =>
            position += relativeTo == Space.Self ? TransformDirection(translation) : translation;

        public void Translate(float x, float y, float z) => Translate(new Vector3(x, y, z));

        public void Translate(float x, float y, float z, Space relativeTo) => Translate(new Vector3(x, y, z), relativeTo);

        public void Rotate(Vector3 eulers) => Rotate(eulers, Space.Self);

        public void Rotate(Vector3 eulers, Space relativeTo)
        {
            var delta = Quaternion.Euler(eulers);
            if (relativeTo == Space.Self)
            {
                localRotation = localRotation * delta;
            }
            else
            {
                rotation = delta * rotation;
            }
        }

        public void Rotate(float x, float y, float z) => Rotate(new Vector3(x, y, z));

        public void Rotate(Vector3 axis, float angle) => Rotate(axis, angle, Space.Self);

        public void Rotate(Vector3 axis, float angle, Space relativeTo) =>
            Rotate(Quaternion.AngleAxis(angle, axis).eulerAngles, relativeTo);

        public void RotateAround(Vector3 point, Vector3 axis, float angle)
        {
            var turn = Quaternion.AngleAxis(angle, axis);
            position = point + turn * (position - point);
            rotation = turn * rotation;
        }

        public void LookAt(Transform target) => LookAt(target.position);

        public void LookAt(Vector3 worldPosition) => LookAt(worldPosition, Vector3.up);

        public void LookAt(Vector3 worldPosition, Vector3 worldUp)
        {
            var direction = worldPosition - position;
            if (direction != Vector3.zero)
            {
                rotation = Quaternion.LookRotation(direction, worldUp);
            }
        }

        #endregion

        #region Hierarchy

        public Transform parent
        {
            get => Parent;
            set => SetParent(value, true);
        }

        public Transform root => Parent == null ? this : Parent.root;

        public int childCount => Children.Count;

        /// <summary>
        /// An index out of range throws ArgumentOutOfRangeException from the list here, while Unity
        /// throws a UnityException.
        /// </summary>
        public Transform GetChild(int index) => Children[index];

        public void SetParent(Transform newParent) => SetParent(newParent, true);

        public void SetParent(Transform newParent, bool worldPositionStays)
        {
            if (newParent == Parent)
            {
                return;
            }
            var worldPosition = position;
            var worldRotation = rotation;
            var worldScale = lossyScale;
            bool wasActive = gameObject.activeInHierarchy;
            bool willBeActive = gameObject.activeSelf && (newParent == null || newParent.gameObject.activeInHierarchy);
            if (wasActive && !willBeActive)
            {
                Messages.DeactivateTree(gameObject);
            }
            SetParentInternal(newParent);
            if (worldPositionStays)
            {
                position = worldPosition;
                rotation = worldRotation;
                var parentScale = newParent == null ? Vector3.one : newParent.lossyScale;
                localScale = new Vector3(parentScale.x == 0 ? 0 : worldScale.x / parentScale.x,
                    parentScale.y == 0 ? 0 : worldScale.y / parentScale.y, parentScale.z == 0 ? 0 : worldScale.z / parentScale.z);
            }
            if (!wasActive && willBeActive)
            {
                Messages.ActivateTree(gameObject);
            }
            Messages.Send(this, "OnTransformParentChanged");
        }

        internal void SetParentInternal(Transform newParent)
        {
            if (Parent != null)
            {
                Parent.Children.Remove(this);
            }
            else
            {
                SceneRegistry.Roots.Remove(gameObject);
            }
            Parent = newParent;
            if (Parent != null)
            {
                Parent.Children.Add(this);
            }
            else if (!IsDestroyed && !gameObject.IsDestroyed)
            {
                SceneRegistry.Roots.Add(gameObject);
            }
        }

        private List<Transform> Siblings => Parent != null ? Parent.Children : SceneRegistry.Roots.Select(g => g.transform).ToList();

        public int GetSiblingIndex() => Siblings.IndexOf(this);

        public void SetSiblingIndex(int index)
        {
            if (Parent == null)
            {
                SceneRegistry.Roots.Remove(gameObject);
                SceneRegistry.Roots.Insert(Mathf.Clamp(index, 0, SceneRegistry.Roots.Count), gameObject);
                return;
            }
            Parent.Children.Remove(this);
            Parent.Children.Insert(Mathf.Clamp(index, 0, Parent.Children.Count), this);
        }

        public void SetAsFirstSibling() => SetSiblingIndex(0);

        public void SetAsLastSibling() => SetSiblingIndex(int.MaxValue);

        public Transform Find(string path)
        {
            var current = this;
            foreach (var part in path.Split('/'))
            {
                current = current?.Children.FirstOrDefault(c => c.name == part);
            }
            return current;
        }

        public bool IsChildOf(Transform other)
        {
            for (var t = this; t != null; t = t.Parent)
            {
                if (t == other)
                {
                    return true;
                }
            }
            return false;
        }

        public void DetachChildren()
        {
            foreach (var child in Children.ToList())
            {
                child.SetParent(null, true);
            }
        }

        /// <summary>
        /// Enumerates a snapshot taken by ToList, so reparenting children inside a foreach still
        /// visits every child. Unity's enumerator reads the live child list by index, and the same
        /// loop skips children there.
        /// </summary>
        public IEnumerator GetEnumerator() => Children.ToList().GetEnumerator();

        /// <summary>
        /// Takes the place and the children of the transform that a RectTransform replaces.
        /// </summary>
        internal void TakeOver(Transform old)
        {
            Parent = old.Parent;
            if (Parent != null)
            {
                Parent.Children[Parent.Children.IndexOf(old)] = this;
            }
            foreach (var child in old.Children)
            {
                Children.Add(child);
                child.Parent = this;
            }
            localPosition = old.localPosition;
            localRotation = old.localRotation;
            localScale = old.localScale;
        }

        /// <summary>
        /// Copies the placement of an original into its clone.
        /// </summary>
        internal virtual void CopyFrom(Transform original)
        {
            LocalPosition = original.LocalPosition;
            localRotation = original.localRotation;
            localScale = original.localScale;
        }

        #endregion
    }
}
