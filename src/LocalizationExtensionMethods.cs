using System.Collections.Generic;
using I2.Loc;

/// <summary>
/// Translation of the game's localization keys (see <see cref="LocalizationStaticKeys"/>) through
/// I2 Localization.
/// </summary>
public static class LocalizationExtensionMethods
{
    /// <summary>
    /// The translation of the key <paramref name="id"/> in the current language (or in
    /// <paramref name="overrideLanguage"/>), with each <c>{[NAME]}</c> filled from
    /// <paramref name="parameters"/>; null when the key has no translation.
    /// </summary>
    public static string GetTranslationFromId(this string id, Dictionary<string, string> parameters = null, bool fixForRTL = true, string overrideLanguage = null)
    {
        string translation = LocalizationManager.GetTranslation(id, fixForRTL, overrideLanguage: overrideLanguage);
        if (parameters != null)
        {
            LocalizationManager.ApplyLocalizationParams(ref translation, name => parameters.TryGetValue(name, out var value) ? value : null);
        }
        return translation;
    }
}
