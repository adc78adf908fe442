namespace VM
{
    /// <summary>
    /// Marks a component that opens a tooltip on pointer enter and closes it on pointer exit, so
    /// that selection handlers can drive it the same way under gamepad control.
    /// </summary>
    public interface IFixedTooltip
    {
    }
}
