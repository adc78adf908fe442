/*
 * Event asset type whose payload is a Tuple of a PCCitizenLeader and a RectTransform, sent
 * together as one argument.
 */
using System;
using PC;
using PC.Citizens;
using UnityEngine;
using VM;

[CreateAssetMenu(fileName = "PCUIEventPCCitizenLeaderRectTransform"
                 , menuName = "PC/UI/Events/EventWindowLeadersInteraction/PCUIEventPCCitizenLeaderRectTransform")]
public class PCUIEventPCCitizenLeaderRectTransform : VMEventOneParameter<Tuple<PCCitizenLeader, RectTransform>>
{
}
