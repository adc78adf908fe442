using System.Collections.Generic;
using UnityEngine;

namespace PC
{
    /// <summary>
    /// The portraits of people met who are not citizens, read from data/.
    /// </summary>
    public class PCUINoNameCitizensVisualDefinition : ScriptableObject
    {
        public List<Sprite> NoNameCitizensPortraitsList = new List<Sprite>();
    }
}
