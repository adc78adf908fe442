/*
 * Event asset type carrying a PCEventWithChoiceAsset, created from the leaders-interaction editor
 * menu.
 */
using PC;
using UnityEngine;
using VM;

[CreateAssetMenu(fileName = "PCUIEventPCEventWithChoiceAsset"
                 , menuName = "PC/UI/Events/EventWindowLeadersInteraction/PCEventWithChoiceAsset")]
public class PCUIEventPCEventWithChoiceAsset : VMEventOneParameter<PCEventWithChoiceAsset>
{
}
