/*
 * Manages the markers above one terrain tile: one root billboard for quest conditions and one for
 * delayed game events. Each sits on its own anchor object at the tile's ground centre. Every
 * condition ID or event instance marking the tile is recorded. With one record, the billboard gets
 * a tooltip and a click handler; with more, it shows only the count. Hiding a marker removes its
 * record, and if any remain the first remaining one is shown again and true is returned so the
 * owner keeps the entry. The event billboard's fill follows the tick-based event's progress.
 */
using PC.GameEvents;
using PC.Notifications;
using PC.Quests;
using PC.WorldView;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using VM;

using PC.Extensions;

namespace PC.TerrainGrid
{
    public class PCUITileBillboards
    {
        /// <summary>
        /// Public so the owning controller can bind to the tile's focus event and destroy both
        /// anchor objects.
        /// </summary>
        public PCTerrainGridTile Tile;
        public GameObject GameObjectForTransform;
        public GameObject GameObjectForEventBillboardsTransform;

        private PCGameEventsManager GameEventsManager;

        [SerializeField]
        private PCBillboardData ModuleInfoBillboard;

        private PCBillboards DelayedEventsBillboards;
        private PCBillboardData DelayedEventsBillboardsData;

        private PCBillboards QuestConditionsBillboards;
        private PCBillboardData QuestConditionsBillboardsData;

        private PCWorldViewController WorldViewController;
        private PCBillboardsIcons BillboardsIcons;

        /// <summary>
        /// Keyed by condition ID. The first quest and marker type stored for an ID are kept; later
        /// shows with the same ID do not overwrite them.
        /// </summary>
        private readonly Dictionary<string, Tuple<PCQuest, PCQuestsLocationController.MarkerType>> QuestConditionsForMarkersDictionary = new Dictionary<string, Tuple<PCQuest, PCQuestsLocationController.MarkerType>>();
        /// <summary>
        /// Holds each event instance once. The first entry drives the fill value and click
        /// handling.
        /// </summary>
        private readonly List<PCGameEventInstance> DelayedEventInstancesForMarkersList = new List<PCGameEventInstance>();

        public PCUITileBillboards(PCTerrainGridTile tile, Transform parentTransform, PCBillboardsIcons billboardsIcons, PCWorldViewController worldViewController,
            PCGameEventsManager gameEventsManager)
        {
            Tile = tile;
            WorldViewController = worldViewController;
            BillboardsIcons = billboardsIcons;
            GameEventsManager = gameEventsManager;

            InitializeTransform(parentTransform);
        }

        /// <summary>
        /// Quest and event billboards get separate anchors at the same position. The event root
        /// billboard later gets a horizontal offset of 3, and the quest one gets 0.
        /// </summary>
        private void InitializeTransform(Transform parentTransform)
        {
            GameObjectForTransform = new GameObject("QuestTileBillboards");
            GameObjectForTransform.SetParent(parentTransform);
            GameObjectForTransform.transform.position = Tile.GroundCenterPosition;

            QuestConditionsBillboards = new PCBillboards();
            QuestConditionsBillboards.Initialize(WorldViewController, GameObjectForTransform.transform, 1f, 1f);

            GameObjectForEventBillboardsTransform = new GameObject("EventTileBillboards");
            GameObjectForEventBillboardsTransform.SetParent(parentTransform);
            GameObjectForEventBillboardsTransform.transform.position = Tile.GroundCenterPosition;

            DelayedEventsBillboards = new PCBillboards();
            DelayedEventsBillboards.Initialize(WorldViewController, GameObjectForEventBillboardsTransform.transform, 1f, 1f);
        }


        public void ShowQuestBillboard(string questConditionID, PCQuestsLocationController.MarkerType markerType, PCQuest quest)
        {
            // Only the first registration of a condition ID is stored, but the sprite below always
            // uses the marker type just passed.
            if (!QuestConditionsForMarkersDictionary.ContainsKey(questConditionID))
            {
                QuestConditionsForMarkersDictionary[questConditionID] = new Tuple<PCQuest, PCQuestsLocationController.MarkerType>(quest, markerType);
            }

            Sprite markerSprite = BillboardsIcons.GetQuestMarkerIconBasedOnMarkerType(markerType);

            // Example: with conditions A and B recorded, the root billboard shows "2" and gets no
            // tooltip or click binding. With only A, it has empty text and the tooltip set below.
            if (QuestConditionsForMarkersDictionary.Count > 1)
            {
                QuestConditionsBillboardsData = QuestConditionsBillboards.AddOrRefreshBillboard(EBillboardType.Root,
                    QuestConditionsForMarkersDictionary.Count.ToString(), markerSprite, new Color(0.7960784f, 0.5058824f, 0.2901961f), 1, false, false, false, null, "", false,
                    EBillboardBackgroundStyle.DefaultBgEnabled);
            }
            else
            {
                QuestConditionsBillboardsData = QuestConditionsBillboards.AddOrRefreshBillboard(EBillboardType.Root, "", markerSprite, 
                    new Color(0.7960784f, 0.5058824f, 0.2901961f), 1, false, false, false, null, "", false,
                    EBillboardBackgroundStyle.DefaultBgEnabled);

                if (QuestConditionsBillboardsData is PCRootBillboardData rootBillboard)
                {
                    rootBillboard.AdditionalHorizontalOffset = 0;

                    // Bind to billboard clicks
                    rootBillboard.EventBillboardClicked += CallOnQuestBillboardClick;

                    // Setup tooltip
                    var conditionDescription = quest.Asset.SuccessConditionDescriptions
                                                    .FirstOrDefault(c => c.Id.Equals(questConditionID
                                                                                     .Substring(quest.Asset.Data.ID.Length)));

                    // The lookup above cuts the quest data ID's length off the front of the
                    // condition ID and matches the rest against description IDs. With no match,
                    // only an error is logged and the billboard gets no tooltip.
                    if (conditionDescription != null)
                    {
                        rootBillboard.SetBillboardTooltip(quest.Name, quest.GetConditionDescriptionText(conditionDescription));
                    }
                    else
                    {
                        Debug.LogError($"Condition not found - questConditionID: {questConditionID}");
                    }
                }
            }
        }

        public bool HideQuestBillboard(string questConditionID, PCTerrainGridTile tile)
        {
            // A null tile returns false without touching the billboard or the records.
            if (tile == null) return false;

            QuestConditionsBillboardsData.EventBillboardClicked -= CallOnQuestBillboardClick;
            QuestConditionsBillboards.HideBillboard(QuestConditionsBillboardsData);

            // The root billboard is hidden first and rebuilt by OnQuestBillboardRemoved if other
            // conditions remain.
            bool succ = OnQuestBillboardRemoved(questConditionID, tile);
            return succ;
        }

        private bool OnQuestBillboardRemoved(string questConditionID, PCTerrainGridTile tile)
        {
            // Removes the condition, then re-shows the first remaining one the dictionary
            // enumerates so the count reflects what is left. For example, three conditions minus
            // one re-shows one with text "2".
            if (QuestConditionsForMarkersDictionary.Any())
            {
                QuestConditionsForMarkersDictionary.Remove(questConditionID);
            }

            if (QuestConditionsForMarkersDictionary.Any())
            {
                var nextMarker = QuestConditionsForMarkersDictionary.First();
                ShowQuestBillboard(nextMarker.Key, nextMarker.Value.Item2, nextMarker.Value.Item1);
                return true;
            }
            
            return false;
        }


        public void CallOnQuestBillboardClick()
        {
        }




        public void ShowEventBillboard(PCGameEventInstance eventInstance)
        {
            // Duplicates are ignored, so the count shown is of distinct instances.
            if (!DelayedEventInstancesForMarkersList.Contains(eventInstance))
            {
                DelayedEventInstancesForMarkersList.Add(eventInstance);
            }

            if (DelayedEventInstancesForMarkersList.Count > 1)
            {
                DelayedEventsBillboardsData = DelayedEventsBillboards.AddOrRefreshBillboard(EBillboardType.Root,
                    DelayedEventInstancesForMarkersList.Count.ToString(), BillboardsIcons.PointOfInterestQuestIcon,
                    new Color(0.7960784f, 0.5058824f, 0.2901961f), 1, false, false, false, null, "", false,
                    EBillboardBackgroundStyle.DefaultBgEnabled);
            }
            else
            {
                DelayedEventsBillboardsData = DelayedEventsBillboards.AddOrRefreshBillboard(EBillboardType.Root, "", 
                    BillboardsIcons.PointOfInterestQuestIcon, new Color(0.7960784f, 0.5058824f, 0.2901961f), 1, false, false, false, 
                    null, "", false, EBillboardBackgroundStyle.DefaultBgEnabled);

                if (DelayedEventsBillboardsData is PCRootBillboardData rootBillboard)
                {
                    // The fill starts from the current progress. It is then pulled from
                    // RefreshQuestBillboardFill while the billboard is marked updatable.
                    var tickBasedEvent = GameEventsManager.GetState().TimeoutsController.GetTickBasedEventByEventInstance(eventInstance);

                    rootBillboard.Updatable = true;
                    rootBillboard.AdditionalHorizontalOffset = 3;

                    rootBillboard.OuterFillerValue = tickBasedEvent.Percent;
                    rootBillboard.OuterFillerFunc = RefreshQuestBillboardFill;

                    // Bind to billboard clicks
                    rootBillboard.EventBillboardClicked += CallEventOnBillboardClick;

                    // Setup tooltip
                    rootBillboard.SetBillboardTooltip(
                        LocalizationStaticKeys.TOOLTIPDESCRIPTIONS_BillboardTooltip_EventName.GetTranslationFromId(), 
                        LocalizationStaticKeys.TOOLTIPDESCRIPTIONS_BillboardTooltip_EventDescription.GetTranslationFromId());
                }
            }
        }

        /// <summary>
        /// Reads the progress of the first recorded event, and returns 1 when no tick-based event
        /// is found for it.
        /// </summary>
        private float RefreshQuestBillboardFill()
        {
            var tickBasedEvent = GameEventsManager
                .GetState().TimeoutsController
                .GetTickBasedEventByEventInstance(DelayedEventInstancesForMarkersList.First());

            if (!tickBasedEvent) return 1f;

            return tickBasedEvent.Percent;
        }

        public void CallEventOnBillboardClick()
        {
            // Starts the timeout of the first recorded instance; does nothing when the list is
            // empty.
            if (DelayedEventInstancesForMarkersList.Any())
            {
                GameEventsManager.GetState().TimeoutsController
                                 .StartTimeoutEvent(DelayedEventInstancesForMarkersList.First());
            }
        }

        public bool HideEventBillboard(PCGameEventInstance eventInstance)
        {
            DelayedEventsBillboardsData.EventBillboardClicked -= CallEventOnBillboardClick;
            // Removes the event root billboard by type and icon; OnEventBillboardRemoved rebuilds
            // it if other events remain.
            DelayedEventsBillboards.RemoveBillboard(EBillboardType.Root, BillboardsIcons.PointOfInterestQuestIcon);

            bool succ = OnEventBillboardRemoved(eventInstance);
            return succ;
        }

        private bool OnEventBillboardRemoved(PCGameEventInstance eventInstance)
        {
            // Same pattern as for quests. Example: with events X and Y, removing X re-shows Y
            // alone, with empty text, tooltip and click binding, and returns true.
            if (DelayedEventInstancesForMarkersList.Any())
            {
                DelayedEventInstancesForMarkersList.Remove(eventInstance);
            }

            if (DelayedEventInstancesForMarkersList.Any())
            {
                var nextEvent = DelayedEventInstancesForMarkersList.First();
                ShowEventBillboard(nextEvent);
                return true;
            }
            
            return false;
        }
    }
}
