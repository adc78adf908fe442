/*
 * Concrete event asset type carrying a PCSavedGameModel, created from the editor menu.
 */
using PC.ViewModels;
using UnityEngine;
using VM;

[CreateAssetMenu(fileName = "PCSavedGameModel", menuName = "PC/UI/Events/Menu/SavedGameModel")]
public class PCEventSavedGameModel : VMEventOneParameter<PCSavedGameModel> {}
