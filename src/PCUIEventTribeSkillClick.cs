/*
 * Event asset type carrying a PCCitizenSkillAsset, created from the TribeWindow menu.
 */
using PC.Citizens;
using UnityEngine;
using VM;

[CreateAssetMenu(fileName = "PCUIEventSkillClick", menuName = "PC/UI/Events/TribeWindow/SkillClick")]
public class PCUIEventTribeSkillClick : VMEventOneParameter<PCCitizenSkillAsset> {}
