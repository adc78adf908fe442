using UnityEngine;

namespace VM
{
    /// <summary>
    /// A tooltip that shows its own four texts in its descriptive content: those set in the scene
    /// from the start, and each new one as soon as it is set.
    /// </summary>
    public class VMDescriptiveFixedTooltip : VMFixedTooltip
    {
        [SerializeField] private string TooltipText;
        [SerializeField] private string TooltipAdditionalInfo;
        [SerializeField] private string TooltipHeader;
        [SerializeField] private string TooltipDescription;

        protected string Text
        {
            get => TooltipText;
            set => SetField(ref TooltipText, value);
        }

        protected string AdditionalInfo
        {
            get => TooltipAdditionalInfo;
            set => SetField(ref TooltipAdditionalInfo, value);
        }

        protected string Header
        {
            get => TooltipHeader;
            set => SetField(ref TooltipHeader, value);
        }

        protected string Description
        {
            get => TooltipDescription;
            set => SetField(ref TooltipDescription, value);
        }

        private void Start()
        {
            ApplyTexts();
        }

        private void SetField(ref string field, string value)
        {
            field = value;
            ApplyTexts();
        }

        private void ApplyTexts()
        {
            var content = Content<VMDescriptiveTooltipContent>();
            if (content)
            {
                content.Setup(TooltipText, TooltipAdditionalInfo, TooltipHeader, TooltipDescription);
                SetTextInGame();
            }
        }
    }
}
