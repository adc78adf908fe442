// Stand-in for I2 Localization's LocalizationManager (I2.Loc), written for this project's stand-in engine.
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Text.Json;

namespace I2.Loc
{
    /// <summary>
    /// Holds the terms of every language and translates terms into the current language. The terms
    /// come from one JSON file a language, <c>&lt;Language&gt;.json</c> holding
    /// <c>{ "Code": "en", "Terms": { "TERM": "text", ... } }</c>, read by <see cref="LoadTerms"/>.
    /// Right-to-left shaping is a drawing matter and is left out, so the RTL flags change nothing.
    /// </summary>
    public static class LocalizationManager
    {
        public delegate void OnLocalizeCallback();

        public delegate object _GetParam(string param);

        private static readonly Dictionary<string, Dictionary<string, string>> TermsByLanguage = new Dictionary<string, Dictionary<string, string>>();
        private static readonly Dictionary<string, string> CodesByLanguage = new Dictionary<string, string>();
        private static readonly List<string> Languages = new List<string>();
        private static readonly List<string> Terms = new List<string>();
        private static string OwnCurrentLanguage;

        /// <summary>
        /// Raised after the current language changes, so that cached texts can be translated again.
        /// </summary>
        public static event OnLocalizeCallback OnLocalizeEvent;

        /// <summary>
        /// The name of the language terms are translated into. Setting a language that has no terms
        /// keeps the current one.
        /// </summary>
        public static string CurrentLanguage
        {
            get => OwnCurrentLanguage;
            set
            {
                if (value == OwnCurrentLanguage || !TermsByLanguage.ContainsKey(value ?? string.Empty))
                {
                    return;
                }
                OwnCurrentLanguage = value;
                OnLocalizeEvent?.Invoke();
            }
        }

        /// <summary>
        /// The code of the current language, e.g. "en" or "zh-CN".
        /// </summary>
        public static string CurrentLanguageCode => OwnCurrentLanguage != null ? CodesByLanguage[OwnCurrentLanguage] : string.Empty;

        /// <summary>
        /// Stand-in only: reads every <c>*.json</c> in <paramref name="folder"/>, one language a file
        /// named after the language, in place of the terms the package keeps in its assets. The
        /// current language stays if it is still there, else English, else the first one read.
        /// </summary>
        public static void LoadTerms(string folder)
        {
            TermsByLanguage.Clear();
            CodesByLanguage.Clear();
            Languages.Clear();
            Terms.Clear();
            var files = Directory.GetFiles(folder, "*.json");
            System.Array.Sort(files, System.StringComparer.Ordinal);
            foreach (var file in files)
            {
                var language = Path.GetFileNameWithoutExtension(file);
                using var document = JsonDocument.Parse(File.ReadAllText(file));
                var root = document.RootElement;
                var terms = new Dictionary<string, string>();
                foreach (var term in root.GetProperty("Terms").EnumerateObject())
                {
                    terms[term.Name] = term.Value.GetString();
                    if (!Terms.Contains(term.Name))
                    {
                        Terms.Add(term.Name);
                    }
                }
                TermsByLanguage[language] = terms;
                CodesByLanguage[language] = root.GetProperty("Code").GetString();
                Languages.Add(language);
            }
            if (OwnCurrentLanguage == null || !TermsByLanguage.ContainsKey(OwnCurrentLanguage))
            {
                OwnCurrentLanguage = TermsByLanguage.ContainsKey("English") ? "English" : Languages.Count > 0 ? Languages[0] : null;
            }
        }

        /// <summary>
        /// The names of the languages that have terms, in the order they were read.
        /// </summary>
        public static List<string> GetAllLanguages() => new List<string>(Languages);

        /// <summary>
        /// Every term of every language, each once.
        /// </summary>
        public static List<string> GetTermsList() => new List<string>(Terms);

        /// <summary>
        /// The translation of <paramref name="Term"/> in the current language (or in
        /// <paramref name="overrideLanguage"/>), or null when the term has none there.
        /// </summary>
        public static string GetTranslation(string Term, bool FixForRTL = true, int maxLineLengthForRTL = 0, bool ignoreRTLnumbers = true, string overrideLanguage = null)
        {
            TryGetTranslation(Term, out var translation, FixForRTL, maxLineLengthForRTL, ignoreRTLnumbers, overrideLanguage);
            return translation;
        }

        /// <summary>
        /// False, with a null translation, when the language has no text for the term.
        /// </summary>
        public static bool TryGetTranslation(string Term, out string Translation, bool FixForRTL = true, int maxLineLengthForRTL = 0, bool ignoreRTLnumbers = true, string overrideLanguage = null)
        {
            Translation = null;
            var language = overrideLanguage ?? OwnCurrentLanguage;
            if (string.IsNullOrEmpty(Term) || language == null || !TermsByLanguage.TryGetValue(language, out var terms))
            {
                return false;
            }
            return terms.TryGetValue(Term, out Translation);
        }

        /// <summary>
        /// Replaces each <c>{[NAME]}</c> in <paramref name="translation"/> with the value
        /// <paramref name="getParam"/> gives for NAME; a parameter with no value stays as written.
        /// </summary>
        public static void ApplyLocalizationParams(ref string translation, _GetParam getParam)
        {
            if (translation == null)
            {
                return;
            }
            var result = new StringBuilder();
            int index = 0;
            while (index < translation.Length)
            {
                int start = translation.IndexOf("{[", index, System.StringComparison.Ordinal);
                int end = start < 0 ? -1 : translation.IndexOf("]}", start + 2, System.StringComparison.Ordinal);
                if (end < 0)
                {
                    result.Append(translation, index, translation.Length - index);
                    break;
                }
                result.Append(translation, index, start - index);
                var value = getParam(translation.Substring(start + 2, end - start - 2));
                result.Append(value != null ? value.ToString() : translation.Substring(start, end + 2 - start));
                index = end + 2;
            }
            translation = result.ToString();
        }
    }
}
