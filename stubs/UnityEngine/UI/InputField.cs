// Stand-in for UnityEngine.UI.InputField (Unity engine), written for this project's stand-in engine.
namespace UnityEngine.UI
{
    /// <summary>
    /// Unity's older text input; the game only asks whether a selectable is one (its fields are
    /// TextMeshPro's TMP_InputField).
    /// </summary>
    public class InputField : Selectable
    {
    }
}
