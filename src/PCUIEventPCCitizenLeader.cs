/*
 * Event asset type carrying a PCCitizenLeader, created from the leaders-interaction editor menu.
 */
using PC;
using PC.Citizens;
using UnityEngine;
using VM;

[CreateAssetMenu(fileName = "PCUIEventPCCitizenLeader"
                 , menuName = "PC/UI/Events/EventWindowLeadersInteraction/PCCitizenLeader")]
public class PCUIEventPCCitizenLeader : VMEventOneParameter<PCCitizenLeader>
{
}
