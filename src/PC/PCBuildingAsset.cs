using System.Collections.Generic;
using PC.Hyperlinks;
using UnityEngine;

namespace PC
{
    /// <summary>
    /// A building as read from data/: its data, category, icon and prefab.
    /// </summary>
    public class PCBuildingAsset : ScriptableObject
    {
        public PCDataBuildingsModesTuple Data = new PCDataBuildingsModesTuple();
        public PCBuildingUiCategoryAsset Category;
        public Sprite Icon;
        public GameObject Prefab;
        public List<GameObject> PrefabVariants = new List<GameObject>();

        /// <summary>
        /// Whether its prefab is modelled at the old world scale and needs the world rescaler.
        /// </summary>
        public bool PrefabUseLegacyWorldScale;

        /// <summary>
        /// For a model of several parts, the share of the construction at which each is complete.
        /// </summary>
        public float[] ConstructionPercentLimits;
        public string BlueprintSoundName;

        /// <summary>
        /// The tiles it can stand on; none: any ground.
        /// </summary>
        public List<PCTileDefinitionAsset> BuildableTiles = new List<PCTileDefinitionAsset>();

        /// <summary>
        /// Where its hyperlink leads (the toolbar entry, the encyclopedia...).
        /// </summary>
        public PCHyperlinkAsset Hyperlink;
    }
}
