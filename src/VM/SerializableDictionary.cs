using System;
using System.Collections.Generic;

namespace VM
{
    /// <summary>
    /// A dictionary that can be a serialized field of a script or an asset.
    /// </summary>
    [Serializable]
    public class SerializableDictionary<TKey, TValue> : Dictionary<TKey, TValue>
    {
    }
}
