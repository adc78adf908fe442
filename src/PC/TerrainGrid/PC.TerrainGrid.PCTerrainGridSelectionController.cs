using Sirenix.OdinInspector;

namespace PC.TerrainGrid
{
    public partial class PCTerrainGridSelectionController : SerializedMonoBehaviour
    {
        /// <summary>
        /// Values are explicit, so serialized fields keep their meaning if members are reordered or
        /// inserted; add new shapes at the end with a new number.
        /// </summary>
        public enum EBuildingShapeType
        {
            NonDiagonalLine = 0,
            Rectangle = 1,
            PathLine = 2,
        }
    }
}

namespace PC.WorldView
{
    /// <summary>
    /// Explicit numbers are what serialized billboard settings store, so changing one silently
    /// remaps existing assets.
    /// </summary>
    public enum ERootBillboardFillerStyle
    {
        OuterFiller = 0,
        HorizontalFiller = 1,
        NoFiller = 2,
    }

    public enum EBillboardBackgroundStyle
    {
        IconOutlineNoBg = 0,
        DefaultBgEnabled = 1,
        SquareBgEnabled = 2,
        NoDefaultBgNoOutline = 3,
    }

    public enum EBillboardType
    {
        Root = 0,
        Information = 1,
        Feedback = 2,
    }

    /// <summary>
    /// Defines how different unity components should act in accordance to some value
    /// </summary>
    public interface IVisibleObjectComponentFromPrefabInstance
    {
        /// <summary>
        /// initialize component, defining every dependency inside it, because at the time these components are getting dependencies,
        /// to which they bind, may be in the incorrect state (for example they may receive 0 or -1 instead of correct value)
        /// </summary>
        void Initialize();

        /// <summary>
        /// Call only after Initialize, since binding reads the dependencies Initialize sets up.
        /// </summary>
        void BindToViewBase(PCWorldViewBase viewBase);

        void UnbindFromViewBase();
    }

    public interface IVisibleObjectInstance
    {
        /// <summary>
        /// Width and length are integers while height is a float, so footprint sizes are whole
        /// counts and height is not.
        /// </summary>
        int GetWidth();

        int GetLength();

        float GetHeight();
    }
}



namespace UI.UI.PauseSettings
{
    public enum ColorCategory
    {
        Normal = 0,
        Highlighted = 1,
        Disabled = 2,
        IsOn = 3,
        Pressed = 4
    }
}
