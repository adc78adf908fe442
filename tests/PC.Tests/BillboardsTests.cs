using System.IO;
using System.Linq;
using PC.Host;
using PC.TerrainGrid;
using PC.UI;
using PC.WorldView;
using UnityEngine;
using Xunit;

namespace PC.Tests
{
    /// <summary>
    /// Group H: the billboard records of the world views, their screen widgets, flags and district
    /// labels.
    /// </summary>
    public class BillboardsTests
    {
        private static PCUIBillboardsView Screen => Object.FindObjectOfType<PCUIBillboardsView>();

        private static PCWorldViewStructure ViewAt(int x, int y) =>
            Object.FindObjectOfType<PCWorldViewConstructor>().GetViewForStructure(PCTerrainGridController.Instance.GetTile(x, y).Content.GetStructure());

        private static PCUIBillboardHandler WidgetOf(PCWorldViewBase view) =>
            Screen.ActiveBillboardHandlers.TryGetValue(view.Billboards.GetTargetTransform(), out var handler) ? handler : null;

        [Fact]
        public void WarningAddsOneRecordAndWidgetUntilClearedAndFeedbackExpires()
        {
            var host = GameHost.Boot(TextWriter.Null);
            var radio = ViewAt(6, 8);
            host.Context.Container.Resolve<PCStructureStatesDataManager>().TryGetStateData(PCStructureStateData.StructureState.NotEnoughBricks, out var state);
            radio.Structure.StatesManager.AddState(PCStructureStateData.StructureState.NotEnoughBricks);
            host.RunFrames(2);
            var record = Assert.Single(radio.Billboards.Billboards, b => b.Visible);
            Assert.Same(state.Icon, record.IconSprite);
            var widget = Assert.Single(WidgetOf(radio).InformationBillboards, b => b.gameObject.activeInHierarchy);
            Assert.Same(state.Icon, widget.Icon.sprite);
            radio.Structure.StatesManager.RemoveState(PCStructureStateData.StructureState.NotEnoughBricks);
            host.RunFrames(2);
            Assert.DoesNotContain(radio.Billboards.Billboards, b => b.Visible);
            Assert.Null(WidgetOf(radio));
            radio.OnProductionCycleFinished();
            host.RunFrames(2);
            Assert.Contains(radio.Billboards.Billboards, b => b.BillboardType == EBillboardType.Feedback);
            host.RunFrames(240);
            Assert.DoesNotContain(radio.Billboards.Billboards, b => b.BillboardType == EBillboardType.Feedback);
        }
    }
}
