using System.Linq;
using PC.Laws;
using Zenject;

namespace PC.UI
{
    /// <summary>
    /// Builds the law tree once the game is ready: a node for each law of the law set, in its
    /// category's column, joined to the nodes of its parent laws.
    /// </summary>
    public class PCUILawTreeContainer : PCUITreeContainer
    {
        [Inject] private PCLawManager LawManager;
        [Inject] private PCUILawTreeManager UILawTreeManager;

        public override void Setup()
        {
            base.Setup();
            CreateTree<PCLawAsset, PCUILawTreeNode>(LawManager.GetLawAssetSet().GetAssets().Where(asset => asset).ToList(),
                asset => asset.Data.ID, asset => asset.Data.Category, asset => asset.Data.ParentLaws,
                (node, asset) => node.Setup(UILawTreeManager, LawManager, asset));
        }
    }
}
