using System.Linq;
using PC.TechTree;
using Zenject;

namespace PC.UI
{
    /// <summary>
    /// Builds the tech tree once the game is ready: a node for each perk of the tech tree, in its
    /// category's column, joined to the nodes of its parent perks.
    /// </summary>
    public class PCUITechTreeContainer : PCUITreeContainer
    {
        [Inject] private PCTechTreeManager TechTreeManager;
        [Inject] private PCUITechTreeManager UITechTreeManager;

        public override void Setup()
        {
            base.Setup();
            CreateTree<PCTechTreePerkAsset, PCUITechTreeNode>(TechTreeManager.PerkSet.GetAssets().Where(asset => asset).ToList(),
                asset => asset.Data.ID, asset => asset.Data.TreeCategory, asset => asset.Data.ParentPerks,
                (node, asset) => node.Setup(UITechTreeManager, TechTreeManager, asset));
        }
    }
}
