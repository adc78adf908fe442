using System.Collections.Generic;
using System.Linq;
using PC.TerrainGrid;
using UnityEngine;

namespace PC.WorldView
{
  public partial class PCWorldViewRangesHighlightController
  {
    /// <summary>
    /// Marks the tiles a structure's range reaches on the interaction texture: the given tiles,
    /// or, when none are given, those within the range of the structure's footprint. Active
    /// range takes the service giver's colour, full range a dimmer one.
    /// </summary>
    private void AddSectionsInRangeToInteractionTexture(PCStructureInstance structure, int range, IReadOnlyList<PCTerrainGridTile> tiles, PCBuildingRange.RangeType rangeType)
    {
      if (!structure || range <= 0)
      {
        return;
      }

      IEnumerable<PCTerrainGridTile> tilesInRange = tiles ?? TerrainGridController.AllTiles().Where(tile =>
      {
        var coords = structure.GridCoords;
        var position = tile.GetVectorPosition();
        int dx = Mathf.Max(0, Mathf.Max(coords.Min.x - position.x, position.x - coords.Max.x));
        int dy = Mathf.Max(0, Mathf.Max(coords.Min.y - position.y, position.y - coords.Max.y));
        return Mathf.Max(dx, dy) <= range;
      });

      var color = PCWorldViewStructure.HighlightActiveRangeColorServiceGiver;
      if (rangeType == PCBuildingRange.RangeType.FullRange)
      {
        color *= 0.5f;
      }

      foreach (var tile in tilesInRange)
      {
        if (tile.TryUpdateInteractionPixel(color, false, false))
        {
          tile.ParentSection.InteractionTexturePixelsForRanges.Add(tile);
          tile.ParentSection.DoRefreshRangesOnInteractionTexture = true;
        }
      }
    }
  }
}
