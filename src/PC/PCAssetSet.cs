using System;
using System.Collections.Generic;

namespace PC
{
    /// <summary>
    /// The content assets of one kind that a manager reads, named in data/ and kept in their listed order.
    /// </summary>
    [Serializable]
    public class PCAssetSet<T> where T : UnityEngine.Object
    {
        public List<T> Assets = new List<T>();

        public IReadOnlyList<T> GetAssets() => Assets;
    }
}
