/*
 * Supplies the default position for fixed tooltips: the camera's confined mouse position while an
 * RTS_Camera instance exists, otherwise the base class's position.
 */
using PC.WorldView;
using UnityEngine;
using VM;

namespace PC.UI
{
    [CreateAssetMenu(fileName = "FixedTooltipPositionGetterWithGamepad",
        menuName = "PC/UI/FixedTooltipPositionGetterWithGamepad")]
    public class PCUIFixedTooltipPositionGetterWithGamepad : VMFixedTooltipPositionGetter
    {
        public override Vector3 GetDefaultTooltipPosition()
        {
            if(RTS_Camera.Instance)
                return RTS_Camera.Instance.ConfinedMousePosition;
            return base.GetDefaultTooltipPosition();
        }
    }
}
