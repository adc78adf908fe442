namespace PC
{
    /// <summary>
    /// What shows a whole number and is told when it changes.
    /// </summary>
    public interface IIntChangedListener
    {
        void OnValueChanged(int value);
    }
}
