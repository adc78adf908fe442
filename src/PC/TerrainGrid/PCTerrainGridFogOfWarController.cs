/*
 * Initialize sizes the fog data from the grid, sets each tile's starting visibility, queues every
 * observer already registered, subscribes for later ones and reveals at once. Observers wait in a
 * pending list that OnLateUpdate drains: it reveals the open tiles inside each observer's circle,
 * bumps FogVersion and broadcasts the revealed set. Turning the animation off flushes the queue
 * and makes each later registration flush at once.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace PC.TerrainGrid
{
    /// <summary>
    /// The fog over the island: every tile starts hidden (locked, in closed terrain) and the
    /// visibility observers registered with <see cref="PCTerrainGridTileVisibilityController"/>
    /// reveal the tiles within their range. With the animation on, revealed tiles clear at the
    /// next late update; without it at once.
    /// </summary>
    public class PCTerrainGridFogOfWarController : MonoBehaviour
    {
        private static readonly int FogOfWarTextureID = Shader.PropertyToID("_FogOfWarTexture");

        /// <summary>
        /// Filled by Initialize and by observer registrations, and emptied only by OnLateUpdate.
        /// </summary>
        private readonly List<PCTerrainGridTileVisibilityController.VisibilityObserver> PendingObservers = new List<PCTerrainGridTileVisibilityController.VisibilityObserver>();
        private PCTerrainGridController Controller;
        private Texture2D FogOfWarMapTexture;
        /// <summary>
        /// True by default, so new observers wait for the next OnLateUpdate until
        /// SetAnimationEnabled(false) is called.
        /// </summary>
        private bool AnimationEnabled = true;

        public Vector2Int FogOfWarMapTextureSize { get; private set; }
        public Vector2 FogOfWarMapTextureOffset { get; private set; }

        /// <summary>
        /// Counts the changes of the fog.
        /// </summary>
        public int FogVersion { get; private set; }

        /// <summary>
        /// Raised with the tiles the fog cleared from.
        /// </summary>
        public static event System.Action<HashSet<PCTerrainGridTile>> EventTilesRevealed;

        public void Initialize(PCTerrainGridController controller)
        {
            Controller = controller;
            // Tile counts times UnitsPerTile, so 64 by 48 tiles at 2 units per tile give 128 by
            // 96.
            FogOfWarMapTextureSize = new Vector2Int(controller.GetGlobalTilesCountX * controller.UnitsPerTile, controller.GetGlobalTilesCountY * controller.UnitsPerTile);
            // Half a tile in each direction, so 1 by 1 at 2 units per tile.
            FogOfWarMapTextureOffset = new Vector2(controller.UnitsPerTile * 0.5f, controller.UnitsPerTile * 0.5f);
            // One pixel per tile rather than per unit, and at least 1 by 1, so an empty grid does
            // not ask for a zero-sized texture.
            FogOfWarMapTexture = new Texture2D(Mathf.Max(1, controller.GetGlobalTilesCountX), Mathf.Max(1, controller.GetGlobalTilesCountY));
            foreach (var tile in controller.AllTiles())
            {
                // Tiles in closed terrain start locked in fog and OnLateUpdate never reveals them;
                // every other tile starts hidden.
                tile.VisibilityController.CurrentVisibility = tile.IsInClosedTerrain()
                    ? PCTerrainGridTileVisibilityController.Visibility.LockedInFog
                    : PCTerrainGridTileVisibilityController.Visibility.Hidden;
            }
            PendingObservers.Clear();
            // Observers registered before this controller was initialized are picked up here, so
            // none is missed.
            PendingObservers.AddRange(PCTerrainGridTileVisibilityController.RegisteredObservers);
            // Removing before adding keeps a second Initialize from subscribing the handler twice.
            PCTerrainGridTileVisibilityController.EventObserverRegistered -= OnObserverRegistered;
            PCTerrainGridTileVisibilityController.EventObserverRegistered += OnObserverRegistered;
            // The first reveal runs immediately, whatever AnimationEnabled says.
            OnLateUpdate();
        }

        private void OnDestroy()
        {
            // The event is static, so the handler must be removed here or a destroyed controller
            // would keep being called.
            PCTerrainGridTileVisibilityController.EventObserverRegistered -= OnObserverRegistered;
        }

        public Texture2D GetFogOfWarMapTexture() => FogOfWarMapTexture;

        private void OnObserverRegistered(PCTerrainGridTileVisibilityController.VisibilityObserver observer)
        {
            PendingObservers.Add(observer);
            // With the animation off, each registration is handled at once instead of waiting for
            // the late update.
            if (!AnimationEnabled)
            {
                OnLateUpdate();
            }
        }

        /// <summary>
        /// Clears the fog around the observers registered since the last call.
        /// </summary>
        public void OnLateUpdate()
        {
            // With nothing pending, or before Initialize has set a controller, FogVersion is left
            // unchanged and no event fires.
            if (PendingObservers.Count == 0 || !Controller)
            {
                return;
            }
            var revealed = new HashSet<PCTerrainGridTile>();
            foreach (var observer in PendingObservers.ToList())
            {
                // Scans the square of side 2*Range+1 around the observer and keeps only the tiles
                // inside the circle: with Range 2, offset (2,1) is out since 4+1 > 4, while (2,0)
                // and (1,1) are in. Range 0 reveals only the observer's own tile.
                for (int x = observer.Position.x - observer.Range; x <= observer.Position.x + observer.Range; x++)
                {
                    for (int y = observer.Position.y - observer.Range; y <= observer.Position.y + observer.Range; y++)
                    {
                        var tile = Controller.GetTile(x, y);
                        int dx = x - observer.Position.x, dy = y - observer.Position.y;
                        // A null tile is skipped, and so are tiles in closed terrain and tiles
                        // whose IsHiddenInFogOfWar is false, so each tile is reported at most once
                        // per call.
                        if (tile != null && dx * dx + dy * dy <= observer.Range * observer.Range && !tile.IsInClosedTerrain() && tile.IsHiddenInFogOfWar)
                        {
                            tile.VisibilityController.CurrentVisibility = PCTerrainGridTileVisibilityController.Visibility.Revealed;
                            revealed.Add(tile);
                        }
                    }
                }
                // Each observer's callback runs after its own scan, even if it revealed nothing.
                observer.OnRevealed?.Invoke();
            }
            PendingObservers.Clear();
            // FogVersion rises once for every call that had pending observers, whether or not any
            // tile changed.
            FogVersion++;
            // Listeners are told only when at least one tile was revealed.
            if (revealed.Count > 0)
            {
                EventTilesRevealed?.Invoke(revealed);
            }
        }

        public void SetAnimationEnabled(bool enabled)
        {
            AnimationEnabled = enabled;
            // Switching the animation off flushes the observers queued while it was on.
            if (!enabled)
            {
                OnLateUpdate();
            }
        }

        /// <summary>
        /// Puts the fog map on the water materials so water under the fog darkens too.
        /// </summary>
        public void ApplyFogToWaterMaterials()
        {
            if (!Controller)
            {
                return;
            }
            // The water manager and its default material may each be missing; either case skips
            // that material.
            if (Controller.WaterManager && Controller.WaterManager.DefaultWaterMaterial)
            {
                Controller.WaterManager.DefaultWaterMaterial.SetTexture(FogOfWarTextureID, FogOfWarMapTexture);
            }
            // Only sections that have a water-under-terrain material are set.
            foreach (var section in Controller.TerrainSections.Where(s => s.WaterUnderTerrainMaterial))
            {
                section.WaterUnderTerrainMaterial.SetTexture(FogOfWarTextureID, FogOfWarMapTexture);
            }
        }
    }
}
