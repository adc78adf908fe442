using System;
using UnityEngine;

namespace PC.WorldView
{
    /// <summary>
    /// An effect object that ends itself after its time: it tells its listeners, then is destroyed.
    /// </summary>
    public class DestroyGameObjectAfterTime : MonoBehaviour
    {
        public float Lifetime = 2f;

        private float Elapsed;

        public event Action EventTimeOut;

        private void Update()
        {
            Elapsed += UnityEngine.Time.deltaTime;
            if (Elapsed < Lifetime)
            {
                return;
            }
            EventTimeOut?.Invoke();
            Destroy(gameObject);
        }
    }
}
