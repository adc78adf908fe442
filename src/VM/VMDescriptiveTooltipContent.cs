using TMPro;
using UnityEngine;

namespace VM
{
    /// <summary>
    /// A tooltip of up to four texts: a title, the content under it, a header and a description.
    /// An empty text is hidden. Subclasses add optional sections that each set-up starts without.
    /// </summary>
    public class VMDescriptiveTooltipContent : VMFixedTooltipContent
    {
        [SerializeField] private TMP_Text Title;
        [SerializeField] private TMP_Text Content;
        [SerializeField] private TMP_Text Header;
        [SerializeField] private TMP_Text Description;

        /// <summary>
        /// Sets all four texts; the optional sections are switched off first and
        /// <see cref="BaseSetupCompleted"/> runs last.
        /// </summary>
        public VMDescriptiveTooltipContent Setup(string title = "", string content = "", string header = "", string description = "")
        {
            DisableAdditionalComponents();
            SetLabel(Title, title);
            SetAdditionalInfo(content);
            SetHeader(header);
            SetDescription(description);
            BaseSetupCompleted();
            return this;
        }

        public override void SetText(string text)
        {
            SetLabel(Title, text);
        }

        public VMDescriptiveTooltipContent SetAdditionalInfo(string content)
        {
            SetLabel(Content, content);
            return this;
        }

        public VMDescriptiveTooltipContent SetHeader(string header)
        {
            SetLabel(Header, header);
            return this;
        }

        public VMDescriptiveTooltipContent SetDescription(string description)
        {
            SetLabel(Description, description);
            return this;
        }

        public override bool IsEmpty()
        {
            return IsEmpty(Title) && IsEmpty(Content) && IsEmpty(Header) && IsEmpty(Description);
        }

        /// <summary>
        /// Switches off the subclass's optional sections at the start of each set-up.
        /// </summary>
        public virtual void DisableAdditionalComponents()
        {
        }

        /// <summary>
        /// Runs after the texts of a set-up are in.
        /// </summary>
        public virtual void BaseSetupCompleted()
        {
        }

        /// <summary>
        /// The separator under the texts is wanted when there is a header or a description to set
        /// apart from the title.
        /// </summary>
        protected bool ShouldDecorSeparatorBeVisible()
        {
            return !IsEmpty(Header) || !IsEmpty(Description);
        }

        private static void SetLabel(TMP_Text label, string text)
        {
            if (label)
            {
                label.text = text ?? string.Empty;
                label.gameObject.SetActive(!string.IsNullOrEmpty(text));
            }
        }

        private static bool IsEmpty(TMP_Text label)
        {
            return !label || string.IsNullOrEmpty(label.text);
        }
    }
}
