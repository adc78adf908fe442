/*
 * Exposes the base tooltip's Text, AdditionalInfo, Header and Description as public properties
 * that read and write straight through to the base members, so other code can set tooltip content.
 */
using VM;

namespace PC.UI
{
    public class PCUIDescriptiveFixedTooltip : VMDescriptiveFixedTooltip
    {
        public string Text
        {
            get => base.Text;
            set => base.Text = value;
        }

        public string AdditionalInfo
        {
            get => base.AdditionalInfo;
            set => base.AdditionalInfo = value;
        }

        public string Header
        {
            get => base.Header;
            set => base.Header = value;
        }

        public string Description
        {
            get => base.Description;
            set => base.Description = value;
        }
    }
}
