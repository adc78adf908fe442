using System.Collections.Generic;
using System.IO;
using System.Linq;
using PC.Citizens;
using PC.Host;
using PC.TerrainGrid;
using PC.UI;
using Xunit;
using Object = UnityEngine.Object;

namespace PC.Tests
{
    /// <summary>
    /// Group D: the citizens' capsules in the world, their looks, the district overlay,
    /// decorations, the ambient sounds and the effect setters.
    /// </summary>
    public class CitizensWorldTests
    {
        private static PCCitizenAstarCapsule WaitForCarrier(GameHost host)
        {
            var spawner = Object.FindObjectOfType<CapsuleSpawner>();
            for (int frame = 0; frame < 600 && !spawner.GetComponentInChildren<PCCitizenAstarCapsule>(); frame++)
            {
                host.RunFrames(1);
            }
            return spawner.GetComponentInChildren<PCCitizenAstarCapsule>();
        }

        [Fact]
        public void CarrierWalksFromTheStorageAlongThePathTilesAndArrivesAtTheConstruction()
        {
            var host = GameHost.Boot(TextWriter.Null);
            var capsule = WaitForCarrier(host);
            var command = capsule.GetCommand();
            var tiles = capsule.PathGridTiles;
            while (command.GetTraveledLogisticDistance() < 2)
            {
                host.RunFrames(1);
            }
            host.RunFrames(5);
            Assert.Equal(tiles[1].CenterPosition.x, capsule.PositionWithoutOffset.x, 3);
            Assert.Equal(tiles[1].CenterPosition.z, capsule.PositionWithoutOffset.z, 3);
            var citizen = capsule.GetCitizen();
            float x = capsule.PositionWithoutOffset.x;
            while (command.IsRunning)
            {
                host.RunFrames(1);
                Assert.True(capsule.PositionWithoutOffset.x >= x);
                x = capsule.PositionWithoutOffset.x;
            }
            Assert.Equal(tiles.Last(), citizen.PositionManager.LastEnteredTile);
            Assert.True(citizen.PositionManager.IsChangingPosition());
        }

        [Fact]
        public void ANewFemaleCitizenGetsEitherFemaleModelAndAnOutfitSlotPerCategory()
        {
            var host = GameHost.Boot(TextWriter.Null);
            var views = Object.FindObjectOfType<PCCitizensViewController>();
            var citizen = host.Context.Container.Resolve<PCCitizenManager>().GetState().Citizens.First(c => c.Gender == PCCitizen.EGender.Female);
            var picked = new HashSet<int>();
            for (int i = 0; i < 40; i++)
            {
                citizen.VisualModelIndex = -1;
                views.PutBackToHashSet(views.CreateCitizenView(citizen, views.gameObject));
                picked.Add(citizen.VisualModelIndex);
            }
            Assert.Equal(new[] { 0, 1 }, picked.OrderBy(i => i));
            Assert.Equal(12, citizen.Inventory.Length);
        }
    }
}
