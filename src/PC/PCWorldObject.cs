using System;
using PC.TerrainGrid;
using VM;

namespace PC
{
    /// <summary>
    /// Something placed in the world: how far the fog reveals it, and its end, which it tells
    /// its listeners about once.
    /// </summary>
    public class PCWorldObject : VMSerializableScriptableObject
    {
        private bool Disposed;
        private bool WasRevealed;

        public PCTerrainGridTileVisibilityController.Visibility Visibility { get; private set; } = PCTerrainGridTileVisibilityController.Visibility.Visible;

        public event Action<PCWorldObject> WorldObjectDisposedListeners;
        public event Action EventNonSerializedVisibilityChanged;
        public event Action EventVisibilityFirstRevealed;

        public bool WasDisposed() => Disposed;

        public void SetVisibility(PCTerrainGridTileVisibilityController.Visibility visibility)
        {
            if (Visibility == visibility)
            {
                return;
            }
            Visibility = visibility;
            EventNonSerializedVisibilityChanged?.Invoke();
            if (!WasRevealed && visibility != PCTerrainGridTileVisibilityController.Visibility.Hidden && visibility != PCTerrainGridTileVisibilityController.Visibility.Invisible)
            {
                WasRevealed = true;
                EventVisibilityFirstRevealed?.Invoke();
            }
        }

        /// <summary>
        /// Ends the object; its listeners hear of it once.
        /// </summary>
        public virtual void Dispose()
        {
            if (Disposed)
            {
                return;
            }
            Disposed = true;
            WorldObjectDisposedListeners?.Invoke(this);
        }

        /// <summary>
        /// Forgets every listener, for an object whose views are gone.
        /// </summary>
        public virtual void ClearCallbacks()
        {
            WorldObjectDisposedListeners = null;
            EventNonSerializedVisibilityChanged = null;
            EventVisibilityFirstRevealed = null;
        }
    }
}
