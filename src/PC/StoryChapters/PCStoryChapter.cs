using UnityEngine;

namespace PC.StoryChapters
{
    /// <summary>
    /// A chapter of the running game's story, opened or not yet.
    /// </summary>
    public class PCStoryChapter : ScriptableObject
    {
        public PCStoryChapterAsset Asset { get; private set; }

        public static PCStoryChapter Create(PCStoryChapterAsset asset)
        {
            var chapter = CreateInstance<PCStoryChapter>();
            chapter.name = asset.Data.ID;
            chapter.Asset = asset;
            return chapter;
        }
    }
}
