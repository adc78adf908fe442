/*
 * Declares an empty MonoBehaviour with no fields, methods or Unity callbacks.
 */
using UnityEngine;
namespace UI.UI.PauseSettings
{
    public class PCUISelectableColorSettingHelper : MonoBehaviour
    {
    }
}
