namespace VM
{
    /// <summary>
    /// The panel of a nestable tooltip, whose content holds tooltips of its own: it stays open while
    /// one of them is shown, and gamepad navigation can enter it.
    /// </summary>
    public class VMNestableTooltipView : VMFixedTooltipView
    {
    }
}
