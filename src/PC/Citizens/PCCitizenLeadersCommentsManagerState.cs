using System;
using System.Collections.Generic;
using UnityEngine;

namespace PC.Citizens
{
    /// <summary>
    /// The leaders' comments shown now and waiting: one is active at a time, the others wait in
    /// a queue; an event tells when a comment becomes active or stops being so.
    /// </summary>
    public class PCCitizenLeadersCommentsManagerState : ScriptableObject
    {
        private readonly Queue<PCCitizenLeadersCommentSnippet> Queue = new Queue<PCCitizenLeadersCommentSnippet>();
        private readonly Dictionary<string, int> NextCommentIndexByTribe = new Dictionary<string, int>();
        private PCCitizenLeadersCommentSnippet ActiveSnippet;

        public List<PCCitizenLeadersCommentsManager.Comment> Comments = new List<PCCitizenLeadersCommentsManager.Comment>();

        /// <summary>
        /// Raised with true when a comment becomes active, false when none is.
        /// </summary>
        public event Action<bool> EventNonSerializedCommentSnippetActivationChanged;

        public PCCitizenLeadersCommentSnippet GetActiveSnippet() => ActiveSnippet;

        /// <summary>
        /// Takes the tribe's next comment, in turn, and shows it or queues it behind the one shown.
        /// </summary>
        public void TriggerTribeComment(PCCitizenTribe tribe)
        {
            var comments = Comments.FindAll(c => c.TribeID == tribe.GetId());
            if (comments.Count == 0)
            {
                return;
            }
            NextCommentIndexByTribe.TryGetValue(tribe.GetId(), out int index);
            NextCommentIndexByTribe[tribe.GetId()] = (index + 1) % comments.Count;
            Enqueue(new PCCitizenLeadersCommentSnippet(tribe, comments[index % comments.Count]));
        }

        /// <summary>
        /// Puts the snippet back at the end of the queue, to be shown later.
        /// </summary>
        public void AddSnippetBackToQueue(PCCitizenLeadersCommentSnippet snippet)
        {
            if (snippet == ActiveSnippet)
            {
                ClearActiveSnippet();
            }
            Queue.Enqueue(snippet);
        }

        public void ClearActiveSnippet()
        {
            if (ActiveSnippet == null)
            {
                return;
            }
            ActiveSnippet = null;
            EventNonSerializedCommentSnippetActivationChanged?.Invoke(false);
        }

        public void HideCommentAndTriggerNextFromQueue()
        {
            ClearActiveSnippet();
            if (Queue.Count > 0)
            {
                Activate(Queue.Dequeue());
            }
        }

        private void Enqueue(PCCitizenLeadersCommentSnippet snippet)
        {
            if (ActiveSnippet == null)
            {
                Activate(snippet);
            }
            else
            {
                Queue.Enqueue(snippet);
            }
        }

        private void Activate(PCCitizenLeadersCommentSnippet snippet)
        {
            ActiveSnippet = snippet;
            EventNonSerializedCommentSnippetActivationChanged?.Invoke(true);
        }
    }
}
