/*
 * While the selection controller has a target tile, the warning object is shown only if that
 * tile's definition is the rooftop one; with no target it keeps its last state.
 */
using PC.TerrainGrid;
using UnityEngine;
using Zenject;

namespace PC.UI
{
    public class PCSetupBuildingOnRooftopView : MonoBehaviour
    {
        [Inject] protected PCTerrainGridSelectionController TerrainGridSelectionController = default;
        
        [SerializeField] private GameObject RooftopWarningText = default;

        private void Update()
        {
            if (TerrainGridSelectionController.TargetTile.Tile != null)
            {
                RooftopWarningText.SetActive(TerrainGridSelectionController.TargetTile.DefinitionAsset == 
                                             PCTilesDefinitionsManager.RoofTopTileDefinitionAsset);
            }
        }
    }
}
