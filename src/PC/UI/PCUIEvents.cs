/*
 * Declares ScriptableObject event assets, each created from the asset menu and carrying one
 * payload. The payloads cover status categories, collectable game events, quest selection and
 * views, and tech tree perks.
 */
using I2.Loc;
using PC.Citizens;
using PC.Citizens.Needs;
using PC.GameEvents;
using PC.Quests;
using PC.TechTree;
using UnityEngine;
using UnityEngine.Events;
using VM;
using Zenject;

namespace PC.UI
{
    [JsonIgnoreSerialization]
    [CreateAssetMenu(fileName = "PCUIEventStatusInstanceParameter",
    menuName = "PC/UI/Needs/PCUIEventStatusInstanceParameter")]
    public class PCUIEventStatusInstanceParameter : VMEventOneParameter<PCCitizenStatusCategoryAsset> {}

    [CreateAssetMenu(fileName = "PCUIEventSelectCollectableEventInstance",
    menuName = "PC/UI/Events/SelectCollectableEventInstance")]
    public class PCUIEventSelectCollectableEventInstance : VMEventOneParameter<PCGameEventInstance>
    {
    }

    [CreateAssetMenu(fileName = "PCUIEventSelectQuestInstance",
    menuName = "PC/UI/Events/SelectQuestInstance")]
    public class PCUIEventSelectQuestInstance : VMEventOneParameter<PCQuestInstance>
    {
    }

    [CreateAssetMenu(fileName = "PCUIEventShowQuestInstanceView",
    menuName = "PC/UI/Events/ShowQuestInstanceView")]
    public class PCUIEventShowQuestInstanceView : VMEventOneParameter<PCQuestInstance>
    {
    }

    [CreateAssetMenu(fileName = "PCUIEventShowQuestsView",
    menuName = "PC/UI/Events/ShowQuestsView")]
    public class PCUIEventShowQuestsView : VMEventOneParameter<PCQuestManager>
    {
        [Inject]
        private PCQuestManager QuestManager;
        
        /// <summary>
        /// Lets callers raise the event without an argument by passing the injected quest manager.
        /// </summary>
        public void Invoke()
        {
            Invoke(QuestManager);
        }
    }
    
    /// <summary>
    /// The payload pairs a perk with a bool flag that is named toggle.
    /// </summary>
    [CreateAssetMenu(fileName = "PCUIEventTechTreeTargetPerkWithBool",
    menuName = "PC/UI/Events/TechTree/TechTreeTargetPerkWithBool")]
    public class PCUIEventTechTreeTargetPerkWithBool : VMEventOneParameter<(PCTechTreePerk techTreePerk, bool toggle)>
    {
    }
}
