namespace PC.UI
{
    /// <summary>
    /// The localization keys (I2 terms) of UI texts that are shown through
    /// <see cref="Key.GetLocalized"/>; the texts are in data/Localization/&lt;Language&gt;.json.
    /// </summary>
    public static class PCUILocalization
    {
        public static readonly Key ProductivityPerCitizenKey = new Key("TOOLTIPDESCRIPTIONS_ProductivityPerCitizen");
        public static readonly Key ProductivityPointsKey = new Key("TOOLTIPDESCRIPTIONS_ProductivityPoints");

        /// <summary>
        /// One key and its translation in the current language.
        /// </summary>
        public readonly struct Key
        {
            public readonly string Term;

            public Key(string term)
            {
                Term = term;
            }

            public string GetLocalized() => Term.GetTranslationFromId();
        }
    }
}
