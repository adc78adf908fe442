/*
 * Event asset type carrying a PCCitizenTribe, created from the TribeWindow editor menu.
 */
using PC.Citizens;
using UnityEngine;
using VM;

[CreateAssetMenu(fileName = "PCUIEventShowTribeSkillPopup", menuName = "PC/UI/Events/TribeWindow/ShowTribeSkillPopup")]
public class PCUIEventShowTribeSkillPopup : VMEventOneParameter<PCCitizenTribe> {}
