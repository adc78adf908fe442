using System.Linq;
using PC.Quests;
using UnityEngine;
using Zenject;

namespace PC.StoryChapters
{
    /// <summary>
    /// Opens the story's chapters of a new game, each at its tick or when its quest succeeds.
    /// </summary>
    [CreateAssetMenu(fileName = "PCStoryChaptersManager", menuName = "PC/StoryChapters/StoryChaptersManager")]
    public class PCStoryChaptersManager : ScriptableObject, ITimeClient
    {
        [Inject] private ITimeManager TimeManager;
        [Inject] private PCQuestManager QuestManager;

        [SerializeField] private PCAssetSet<PCStoryChapterAsset> ChapterSet = new PCAssetSet<PCStoryChapterAsset>();

        private PCStoryChaptersManagerState State;

        public PCStoryChaptersManagerState GetState()
        {
            if (!State)
            {
                State = CreateInstance<PCStoryChaptersManagerState>();
            }
            return State;
        }

        /// <summary>
        /// Makes every chapter of the chapter set pending, none open.
        /// </summary>
        public void SetUpNewGame()
        {
            var state = GetState();
            state.CurrentChapter = null;
            state.PendingChapters.Clear();
            state.PendingChapters.AddRange(ChapterSet.GetAssets().Select(PCStoryChapter.Create));
            TimeManager.RegisterClient(this, 1);
        }

        /// <summary>
        /// Opens the first pending chapter that is due; one chapter a tick.
        /// </summary>
        public void OnTick(int tickFrequency)
        {
            var state = GetState();
            var chapter = state.PendingChapters.FirstOrDefault(IsDue);
            if (chapter)
            {
                state.PendingChapters.Remove(chapter);
                state.SetCurrentChapter(PCStoryChapterInstance.Create(chapter, TimeManager.GameCurrentTick));
            }
        }

        private bool IsDue(PCStoryChapter chapter)
        {
            var data = chapter.Asset.Data;
            if (!string.IsNullOrEmpty(data.StartAfterQuest))
            {
                return QuestManager.GetState().SucceededQuestInstances.Any(q => q.Quest.Asset.Data.ID == data.StartAfterQuest);
            }
            return data.StartTick >= 0 && TimeManager.GameCurrentTick >= data.StartTick;
        }
    }
}
