/*
 * Boots the game host with its log discarded, waits for a carrier capsule to leave the storage,
 * and clicks it through the host's command strings. The tests then check the citizen panel and the
 * route lines against host dumps and scene lookups. Both tests share ClickCarrier, which leaves
 * the carrier selected after fixed runs of settling frames. Each test boots its own host, so no
 * state carries over between them.
 */
using System.IO;
using System.Linq;
using PC.Host;
using PC.TerrainGrid;
using PC.UI;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace PC.Tests
{
    /// <summary>
    /// A carrier clicked in the world: its citizen's panel (group F) and its route's lines (group C).
    /// </summary>
    public class CitizenPanelTests
    {
        /// <summary>
        /// Waits for the first carrier to walk out of the storage, then clicks it.
        /// </summary>
        private static PCCitizenAstarCapsule ClickCarrier(GameHost host)
        {
            var spawner = Object.FindObjectOfType<CapsuleSpawner>();
            // The wait stops after 600 frames even if no capsule has appeared. In that case the
            // click finds nothing and the returned capsule is null, so the test fails at its first
            // use.
            for (int frame = 0; frame < 600 && !spawner.GetComponentInChildren<PCCitizenAstarCapsule>(); frame++)
            {
                host.RunFrames(1);
            }
            // These 30 frames let the carrier walk clear of the storage before the click addresses
            // its clone by scene path.
            host.RunFrames(30);
            host.Execute("click CapsuleSpawner/CitizenCapsulePrefab(Clone)");
            host.RunFrames(30);
            return spawner.GetComponentInChildren<PCCitizenAstarCapsule>();
        }

        /// <summary>
        /// Points returns the vertex count of the named line's LineRenderer. The line must be shown
        /// as a clone under PCPathLinesController, or the lookup fails.
        /// </summary>
        private static int Points(string line) => GameHost.Find($"PCPathLinesController/{line}(Clone)/LineRenderer").GetComponent<LineRenderer>().positionCount;

        [Fact]
        public void AClickedCarrierShowsItsPortraitTribeColourSkillsStatusesAndTraitsUntilItDies()
        {
            var host = GameHost.Boot(TextWriter.Null);
            var citizen = ClickCarrier(host).GetCitizen();
            var panel = host.Dump("UIRoot/PCUICitizenView");
            // The root dump, not the panel dump, carries the shown/not-shown flag of
            // PCUICitizenView.
            Assert.DoesNotContain("PCUICitizenView | not shown", host.Dump("UIRoot"));
            Assert.Contains($"Portrait | image {citizen.Tribe.Asset.BaseWorkersSprites[0].name}", panel);
            Assert.Equal(citizen.Tribe.MainColor, GameHost.Find("UIRoot/PCUICitizenView/CitizenGeneralInfo/TribeFlag").GetComponent<Image>().color);
            // Single requires the tribe to have exactly one skill, so the single Value and Icon
            // rows below belong to it.
            var skill = citizen.Tribe.GetSkills().Single();
            Assert.Contains($"Value | text \"{skill.GetLevel()}\"", panel);
            Assert.Contains($"Icon | image {skill.GetSkill().Asset.GetIcon.name}", panel);
            Assert.All(citizen.StatusManager.ActiveStatusesFilteredByTiersAvailability, status => Assert.Contains($"Icon | image {status.CategoryAsset.GetIcon.name}", panel));
            Assert.Contains("Title | text \"Diligent\"", panel);
            citizen.Die();
            // The 60 frames after Die give the panel time to react before the root dump is read
            // again.
            host.RunFrames(60);
            Assert.Contains("PCUICitizenView | not shown", host.Dump("UIRoot"));
        }

        [Fact]
        public void AClickedCarriersRouteShowsADefaultLineOverItsTilesAndATravelledLineGrowingAsItWalks()
        {
            var host = GameHost.Boot(TextWriter.Null);
            var capsule = ClickCarrier(host);
            // The default line has one point per path tile, so a route of 8 tiles gives 8 points.
            Assert.Equal(capsule.PathGridTiles.Count, Points("Default"));
            int travelled = Points("Traveled");
            // A travelled count between 2 and one less than the tile count shows the carrier is
            // partway along its route when clicked.
            Assert.InRange(travelled, 2, capsule.PathGridTiles.Count - 1);
            host.RunFrames(60);
            Assert.True(Points("Traveled") > travelled);
            host.Execute("key UICancel");
            host.RunFrames(2);
            // After UICancel and two frames, nothing containing "line" is left under the
            // controller.
            Assert.DoesNotContain("line", host.Dump("PCPathLinesController"));
        }
    }
}
