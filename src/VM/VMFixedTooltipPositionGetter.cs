using UnityEngine;

namespace VM
{
    /// <summary>
    /// Tells where on the screen tooltips appear: at the mouse cursor unless a subclass knows
    /// better.
    /// </summary>
    [CreateAssetMenu(fileName = "FixedTooltipPositionGetter", menuName = "VM/UI/FixedTooltipPositionGetter")]
    public class VMFixedTooltipPositionGetter : ScriptableObject
    {
        public virtual Vector3 GetDefaultTooltipPosition()
        {
            return Input.mousePosition;
        }
    }
}
