/*
 * Specializes VMEventOneParameterListener with the skill-asset payload, the tribe-upgrade-accept
 * event type and its matching UnityEvent type.
 */
using PC.Citizens;
using UnityEngine;
using UnityEngine.Events;
using VM;

namespace PC.UI
{
    public class PCUIEventTribeUpgradeAcceptListener : VMEventOneParameterListener<
        PCCitizenSkillAsset, 
        PCUIEventTribeUpgradeAccept, 
        PCUIUnityEventTribeUpgradeAccept
    >
    {
        
    }
}
