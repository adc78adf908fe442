using System;
using System.Collections.Generic;
using UnityEngine;

namespace PC.StoryChapters
{
    /// <summary>
    /// The story of the running game: the chapters still to open and the one open now.
    /// </summary>
    public class PCStoryChaptersManagerState : ScriptableObject
    {
        public readonly List<PCStoryChapter> PendingChapters = new List<PCStoryChapter>();

        public PCStoryChapterInstance CurrentChapter;

        public event Action<PCStoryChapterInstance> EventNonSerializedStoryChapterChanged;

        public void SetCurrentChapter(PCStoryChapterInstance chapter)
        {
            CurrentChapter = chapter;
            EventNonSerializedStoryChapterChanged?.Invoke(chapter);
        }
    }
}
