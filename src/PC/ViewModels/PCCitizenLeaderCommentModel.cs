using UnityEngine;

namespace PC.ViewModels
{
    /// <summary>
    /// A tribe leader's comment as the bottom toolbar shows it: the text, the formatted leader
    /// name, the tribe's emblem and the leader's actor id.
    /// </summary>
    public class PCCitizenLeaderCommentModel
    {
        public string LeaderComment { get; set; }
        public string LeaderName { get; set; }
        public Sprite TribeEmblemIcon { get; set; }
        public string LeaderId { get; set; }
    }
}
