using PC.WorldView;
using UnityEngine;

namespace PC
{
    /// <summary>
    /// What the player can place in the world (a building, a road, a decoration): its size,
    /// look, kind and cost.
    /// </summary>
    public interface IBuildableArchetype : IVisibleArchetype
    {
        int GetWidth();
        int GetLength();
        GameObject GetPrefab();
        Color GetPrimitiveColor();
        EStructureType GetStructureType();
        PCResourceSet GetConstructionMaterials();
        bool PrefabUseLegacyWorldScale();
        bool CanBuildNow();
        string GetNameKey();
        string GetAssetID();
    }
}
