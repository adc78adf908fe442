using System;
using System.Collections.Generic;
using UnityEngine;

namespace PC.TerrainGrid
{
    /// <summary>
    /// How far the fog of war reveals a tile, and the biggest range revealed from it; the
    /// observers that reveal the land around them are registered here for the fog to read.
    /// </summary>
    public class PCTerrainGridTileVisibilityController
    {
        public enum Visibility
        {
            Hidden,
            Invisible,
            LockedInFog,
            Unexplored,
            Visible_Unexplored,
            Revealed,
            Visible
        }

        /// <summary>
        /// An observer revealing the tiles within its range of its position.
        /// </summary>
        public class VisibilityObserver
        {
            public int Range;
            public Vector2Int Position;
            public Action OnRevealed;
            public Action OnRemoved;
        }

        private static readonly List<VisibilityObserver> Observers = new List<VisibilityObserver>();

        public static IReadOnlyList<VisibilityObserver> RegisteredObservers => Observers;

        public static event Action<VisibilityObserver> EventObserverRegistered;

        public Visibility CurrentVisibility { get; set; } = Visibility.Visible;

        /// <summary>
        /// The biggest range an observer standing on this tile has revealed.
        /// </summary>
        public int BiggestRangeRevealedFromThisTile { get; set; }

        public static VisibilityObserver RegisterVisibilityObserver(int range, Vector2Int position, Action onRevealed, Action onRemoved)
        {
            var observer = new VisibilityObserver { Range = range, Position = position, OnRevealed = onRevealed, OnRemoved = onRemoved };
            Observers.Add(observer);
            EventObserverRegistered?.Invoke(observer);
            return observer;
        }
    }
}
