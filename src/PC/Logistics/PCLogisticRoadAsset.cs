using System.Collections.Generic;
using UnityEngine;

namespace PC.Logistics
{
    /// <summary>
    /// The data of a road archetype, read from data/: its size, look, kind (road, bridge,
    /// platform, wall, connector of regions), costs, the tiles it stands on and what locks it.
    /// </summary>
    public class PCLogisticRoadAsset : ScriptableObject
    {
        public enum ERoadKind
        {
            Road,
            Bridge,
            Platform,
            Wall,
            RegionsConnector
        }

        public string ID;
        public string NameKey;
        public ERoadKind Kind;
        public int Width = 1;
        public int Length = 1;
        public GameObject Prefab;
        public Sprite Icon;
        public PCBuildingUiCategoryAsset Category;
        public Color PrimitiveColor = Color.white;
        public bool Constructable = true;
        public string LockingPerk;

        /// <summary>
        /// How worn a new piece is not: 1 new, 0 broken.
        /// </summary>
        public float Health = 1f;

        /// <summary>
        /// The id of the road joining regions that goes with this one where it can't stand.
        /// </summary>
        public string RelatedConnector;
        public Dictionary<string, int> ConstructionMaterials = new Dictionary<string, int>();
        public List<PCTileDefinitionAsset> BuildableTiles = new List<PCTileDefinitionAsset>();

        public Sprite GetIcon => Icon;
    }
}
