/*
 * Another event asset type carrying a PCCitizenSkillAsset, listed under the TribeWindow editor
 * menu.
 */
using PC.Citizens;
using UnityEngine;
using VM;

[CreateAssetMenu(fileName = "EventTribeUpgradeAccept", menuName = "PC/UI/Events/TribeWindow/EventTribeUpgradeAccept")]
public class PCUIEventTribeUpgradeAccept : VMEventOneParameter<PCCitizenSkillAsset> {}
