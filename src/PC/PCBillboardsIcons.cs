/*
 * Holds the sprites that world billboards use, made as an editor asset, and picks a quest marker
 * icon from the marker type.
 */
using PC.Quests;
using UnityEngine;

namespace PC
{
    /// <summary>
    /// The icons that world billboards show for quests, events and building states.
    /// </summary>
    [CreateAssetMenu(fileName = "PCBillboardsIcons", menuName = "PC/Billboards/BillboardsIcons")]
    public class PCBillboardsIcons : ScriptableObject
    {
        public Sprite QuestMarkerDefaultIcon;
        public Sprite QuestMarkerBuildIcon;
        public Sprite PointOfInterestQuestIcon;
        public Sprite BuildingWorkforceStoppedIcon;
        public Sprite DepositLockedForScavengeIcon;

        /// <summary>
        /// Only the Build marker type has its own icon; every other marker type gets the default
        /// icon.
        /// </summary>
        public Sprite GetQuestMarkerIconBasedOnMarkerType(PCQuestsLocationController.MarkerType markerType) =>
            markerType == PCQuestsLocationController.MarkerType.Build ? QuestMarkerBuildIcon : QuestMarkerDefaultIcon;
    }
}
