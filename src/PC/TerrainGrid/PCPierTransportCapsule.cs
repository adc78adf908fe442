/*
 * Shows a pier transport in transit and places a citizen view for each transferred citizen on a
 * free animation node from the children's animation controller. Each view is set at its node's
 * first waypoint and starts the node's animation trigger. When no node is left, placement stops
 * and the remaining citizens get no view.
 */
using PC.Positions;
using PC.UI;
using PC.WorldView;
using UnityEngine;

namespace PC.TerrainGrid
{
    public class PCPierTransportCapsule : AStarCapsule
    {
        protected override float MinimumSinkIntoWaterHeight => TerrainGridController.WaterManager.ShallowWaterLevel;


        public PCPierTransportInstance PierTransportInstance { get; private set; }

        public override void Initialize(CapsuleSpawner capsuleSpawner, PCAbstractPositionChangeCommand command)
        {
            base.Initialize(capsuleSpawner, command);

            var citizensHolder = new GameObject("CitizenViews");
            citizensHolder.transform.SetParent(transform, false);

            var structureCitizenAnimationsController =
                GetComponentInChildren<PCStructureCitizenAnimationsController>();

            PierTransportInstance =
                (command.Order as PCPierTransportPositionChangeOrder).PierTransportInstance;

            foreach (var citizen in (command.Order as PCPierTransportPositionChangeOrder)
                     .TransferredCitizens)
            {
                // A null node ends the loop for all remaining citizens, so the number of visible
                // citizens is capped by the number of nodes.
                var node = structureCitizenAnimationsController.GetAvailableNode();
                if (node == null)
                {
                    return;
                }

                var citizenView = capsuleSpawner.CitizensViewController.CreateCitizenView(citizen, citizensHolder);

                var waypoint = node.GetNextWaypoint(null);
                citizenView.transform.position = waypoint.position;
                citizenView.transform.rotation = waypoint.rotation;
                citizenView.SkinnedMeshAnimator.SetTrigger(node.AnimationTriggerName);
            }
        }
    }
}
