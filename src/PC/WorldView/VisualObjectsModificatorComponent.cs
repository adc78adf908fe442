using System.Collections.Generic;
using UnityEngine;

namespace PC.WorldView
{
    /// <summary>
    /// Extra objects set around a structure's model (props, fences), each following a target
    /// transform; refreshed when the model changes, removed with their target.
    /// </summary>
    public class VisualObjectsModificatorComponent : MonoBehaviour
    {
        /// <summary>
        /// An extra object and the transform it follows.
        /// </summary>
        [System.Serializable]
        public class Modificator
        {
            public GameObject Object;
            public Transform Target;
        }

        public List<Modificator> Modificators = new List<Modificator>();

        public int RefreshedAtFrame { get; private set; } = -1;

        public void RemoveAllWithTargetTransform(Transform target)
        {
            foreach (var modificator in Modificators.FindAll(m => m.Target == target))
            {
                if (modificator.Object)
                {
                    Destroy(modificator.Object);
                }
                Modificators.Remove(modificator);
            }
        }

        public void DestroyIfIsEmpty()
        {
            if (Modificators.Count == 0)
            {
                Destroy(this);
            }
        }

        /// <summary>
        /// Puts each extra object where its target is now.
        /// </summary>
        public void ForceRefresh()
        {
            foreach (var modificator in Modificators)
            {
                if (modificator.Object && modificator.Target)
                {
                    modificator.Object.transform.position = modificator.Target.position;
                    modificator.Object.transform.rotation = modificator.Target.rotation;
                }
            }
            RefreshedAtFrame = Time.frameCount;
        }
    }
}
