using UnityEngine;

namespace PC.SaveLoad
{
    /// <summary>
    /// One structure standing in a saved game: the asset it is built from, where it stands,
    /// whether it is built or still under construction and whether its construction has taken
    /// its materials.
    /// </summary>
    public class PCStructureSaveData
    {
        public string Archetype;
        public float X;
        public float Y;
        public float Z;
        public int RotationIndex;
        public int ScaleBonus;
        public float VisualScaleBonus;
        public bool Built;
        public bool HasMaterials;

        public static PCStructureSaveData Create(PCStructureInstance structure)
        {
            var position = structure.VisualPosition;
            return new PCStructureSaveData
            {
                Archetype = ((Object)structure.GetBuildableArchetype()).name,
                X = position.x,
                Y = position.y,
                Z = position.z,
                RotationIndex = structure.RotationIndex,
                ScaleBonus = structure.ScaleBonus,
                VisualScaleBonus = structure.VisualScaleBonus,
                Built = structure.IsBuiltStructure(),
                HasMaterials = structure.GetStructureContent() is PCConstructionCommand construction && construction.HasMaterials
            };
        }

        public Vector3 GetPosition() => new Vector3(X, Y, Z);
    }
}
