using System;
using System.Collections.Generic;
using UnityEngine;

namespace PC.Citizens
{
    /// <summary>
    /// The comments tribe leaders make, read from data/; its state shows them one at a time.
    /// </summary>
    public class PCCitizenLeadersCommentsManager : ScriptableObject
    {
        /// <summary>
        /// A comment of the leader of the tribe with the id TribeID, with the building it links to, if any.
        /// </summary>
        [Serializable]
        public class Comment
        {
            public string TribeID;
            public string TextKey;
            public PCBuilding HyperlinkBuilding;
        }

        public List<Comment> Comments = new List<Comment>();

        private PCCitizenLeadersCommentsManagerState State;

        public PCCitizenLeadersCommentsManagerState GetState()
        {
            if (!State)
            {
                State = CreateInstance<PCCitizenLeadersCommentsManagerState>();
                State.Comments = Comments;
            }
            return State;
        }
    }
}
