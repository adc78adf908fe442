using System;
using UnityEngine;

namespace PC
{
    /// <summary>
    /// A service a building offers (care, safety, faith...), read from data/.
    /// </summary>
    public class PCBuildingServiceAsset : ScriptableObject
    {
        [Serializable]
        public class ServiceData
        {
            public string ID;
            public string Name;

            /// <summary>
            /// Whether citizens use it (rather than buildings).
            /// </summary>
            public bool IsCitizenService = true;
        }

        public ServiceData Data = new ServiceData();
        public Sprite Icon;
    }
}
