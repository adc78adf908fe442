/*
 * UnityEvent that can be set in the Inspector, with handlers receiving a PCCitizenSkillAsset.
 */
using PC.Citizens;
using UnityEngine;
using UnityEngine.Events;
using VM;

namespace PC.UI
{
    [System.Serializable]
    public class PCUIUnityEventTribeUpgradeAccept : UnityEvent<PCCitizenSkillAsset> { }
}
