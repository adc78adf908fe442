/*
 * Records a story chapter opened in the running game together with the tick it opened at, as an
 * object named after the chapter.
 */
using UnityEngine;

namespace PC.StoryChapters
{
    /// <summary>
    /// A chapter as it was opened in the running game.
    /// </summary>
    public class PCStoryChapterInstance : ScriptableObject
    {
        public PCStoryChapter StoryChapter { get; private set; }
        public int StartTick { get; private set; }

        /// <summary>
        /// Create is the only place the properties are set, since their setters are private.
        /// </summary>
        public static PCStoryChapterInstance Create(PCStoryChapter storyChapter, int startTick)
        {
            var instance = CreateInstance<PCStoryChapterInstance>();
            instance.name = storyChapter.name;
            instance.StoryChapter = storyChapter;
            instance.StartTick = startTick;
            return instance;
        }
    }
}
