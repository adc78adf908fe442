/*
 * Event asset type whose payload pairs a PCResource with an int value.
 */
using System.Collections.Generic;
using PC;
using UnityEngine;
using VM;

[CreateAssetMenu(fileName = "PCResourceValue", menuName = "PC/UI/Events/GameResources/ResourceValue")] 
public class PCEventResourceValue : VMEventOneParameter<KeyValuePair<PCResource, int>> 
{
    
}
