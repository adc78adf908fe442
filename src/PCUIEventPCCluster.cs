/*
 * Event asset type carrying a PCCluster, created from the editor menu.
 */
using PC;
using UnityEngine;
using VM;

[CreateAssetMenu(fileName = "PCUIEventPCCluster", menuName = "PC/UI/Events/Clusters/PCCluster")]
public class PCUIEventPCCluster : VMEventOneParameter<PCCluster>
{
}
