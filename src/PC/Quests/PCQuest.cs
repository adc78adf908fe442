using PC.Laws;
using UnityEngine;

namespace PC.Quests
{
    /// <summary>
    /// A quest of the running game, whether started yet or not: its asset and the texts shown for it.
    /// </summary>
    public class PCQuest : ScriptableObject
    {
        public PCQuestAsset Asset { get; private set; }

        /// <summary>
        /// The law a promise quest asks for; null for other quests.
        /// </summary>
        public PCLaw RequestedLaw { get; private set; }

        public string Name => Asset.Data.NameKey.GetTranslationFromId();
        public bool IsPromiseQuest => Asset.Data.IsPromiseQuest;

        public static PCQuest Create(PCQuestAsset asset, PCLawManager lawManager)
        {
            var quest = CreateInstance<PCQuest>();
            quest.name = asset.Data.ID;
            quest.Asset = asset;
            lawManager.TryGetLawById(asset.Data.RequestedLaw, out var law);
            quest.RequestedLaw = law;
            return quest;
        }

        public string GetConditionDescriptionText(PCQuestAsset.ConditionDescription condition) => condition.DescriptionKey.GetTranslationFromId();
    }
}
