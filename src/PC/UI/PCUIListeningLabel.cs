/*
 * Displays each received integer as the label's value text, so 42 shows as "42".
 */
namespace PC.UI
{
    public class PCUIListeningLabel : PCUIBasicLabel, IIntChangedListener
    {
        public void OnValueChanged(int value)
        {
            SetValue(value.ToString());
        }
    }
}
