// Stand-in for UnityEngine.Component (Unity engine).
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>
    /// A part of a GameObject; forwards the component queries to its owner.
    /// </summary>
    public class Component : Object
    {
        internal GameObject Owner;
        internal bool Awoken;
        internal bool EnableSent;
        internal bool Started;

        public GameObject gameObject => Owner;

        public Transform transform => Owner?.transform;

        public override string name
        {
            get => Owner?.name;
            set => Owner.name = value;
        }

        public string tag
        {
            get => Owner.tag;
            set => Owner.tag = value;
        }

        public bool CompareTag(string tag) => Owner.CompareTag(tag);

        public T GetComponent<T>() => Owner.GetComponent<T>();

        public Component GetComponent(Type type) => Owner.GetComponent(type);

        public bool TryGetComponent<T>(out T component) => Owner.TryGetComponent(out component);

        public T[] GetComponents<T>() => Owner.GetComponents<T>();

        public void GetComponents<T>(List<T> results) => Owner.GetComponents(results);

        public T GetComponentInChildren<T>() => Owner.GetComponentInChildren<T>();

        public T GetComponentInChildren<T>(bool includeInactive) => Owner.GetComponentInChildren<T>(includeInactive);

        public T[] GetComponentsInChildren<T>() => Owner.GetComponentsInChildren<T>();

        public T[] GetComponentsInChildren<T>(bool includeInactive) => Owner.GetComponentsInChildren<T>(includeInactive);

        public void GetComponentsInChildren<T>(bool includeInactive, List<T> results) => Owner.GetComponentsInChildren(includeInactive, results);

        public T GetComponentInParent<T>() => Owner.GetComponentInParent<T>();

        public T GetComponentInParent<T>(bool includeInactive) => Owner.GetComponentInParent<T>(includeInactive);

        public T[] GetComponentsInParent<T>(bool includeInactive = false) => Owner.GetComponentsInParent<T>(includeInactive);

        public void SendMessage(string methodName) => Messages.Send(this, methodName);

        internal override void DestroyNow()
        {
            // Destroying a Transform here destroys its whole GameObject, while Unity refuses to
            // destroy a Transform, logs an error and leaves the object as it is.
            if (this is Transform)
            {
                Owner.DestroyNow();
                return;
            }
            if (Owner.activeInHierarchy)
            {
                Messages.Deactivate(this);
            }
            DestroyComponent();
        }

        internal void DestroyComponent()
        {
            if (IsDestroyed)
            {
                return;
            }
            Messages.Destroyed(this);
            IsDestroyed = true;
            Owner.Components.Remove(this);
        }
    }

    /// <summary>
    /// A component that can be switched on and off.
    /// </summary>
    public class Behaviour : Component
    {
        private bool Enabled = true;

        public bool enabled
        {
            get => Enabled;
            set
            {
                if (Enabled == value)
                {
                    return;
                }
                Enabled = value;
                if (Owner != null && Owner.activeInHierarchy)
                {
                    if (value)
                    {
                        Messages.Activate(this);
                    }
                    else
                    {
                        Messages.Disable(this);
                    }
                }
            }
        }

        /// <summary>
        /// As in Unity, true from its OnEnable on: a behaviour that is waking with its object is
        /// not active and enabled until its own OnEnable runs.
        /// </summary>
        public bool isActiveAndEnabled => Enabled && EnableSent && Owner != null && Owner.activeInHierarchy;
    }
}
