using System;
using UnityEngine;

namespace PC.StoryChapters
{
    /// <summary>
    /// A chapter of the story as content: its texts and what opens it.
    /// </summary>
    public class PCStoryChapterAsset : ScriptableObject
    {
        [Serializable]
        public class DataTuple
        {
            public string ID;
            public string NumberKey;
            public string HeaderKey;
            public string ObjectiveKey;
            public string BodyKey;

            /// <summary>
            /// Game tick at which the chapter opens; negative when a quest opens it.
            /// </summary>
            public int StartTick = -1;

            /// <summary>
            /// ID of the quest whose success opens the chapter; empty for none.
            /// </summary>
            public string StartAfterQuest;
        }

        public DataTuple Data = new DataTuple();
    }
}
