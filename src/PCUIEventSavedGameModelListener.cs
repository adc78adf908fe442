/*
 * Pairs the PCEventSavedGameModel asset with a serializable UnityEvent that takes the same
 * PCSavedGameModel payload.
 */
using System;
using PC.ViewModels;
using UnityEngine.Events;
using VM;

[Serializable]
public class PCUnityEventSavedGameModel : UnityEvent<PCSavedGameModel> { }

public class PCEventSavedGameModelListener : VMEventOneParameterListener<PCSavedGameModel, PCEventSavedGameModel, PCUnityEventSavedGameModel>
{
}
