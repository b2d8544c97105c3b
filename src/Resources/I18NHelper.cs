using System.Collections.Generic;

namespace Shared.Client.Resources
{
    /// <summary>
    /// Looks up localized texts by key. Only English texts exist, so every locale falls back to
    /// English.
    /// </summary>
    public static class I18NHelper
    {
        private const string DefaultLanguage = "en";

        private static readonly object LanguageLock = new object();
        private static string _language = DefaultLanguage;

        private static readonly Dictionary<string, Dictionary<string, string>> Texts =
            new Dictionary<string, Dictionary<string, string>>
            {
                {
                    DefaultLanguage, new Dictionary<string, string>
                    {
                        { "Warning.SignOutAfterIdle", "You have been signed out because the device was idle for too long." }
                    }
                }
            };

        /// <summary>
        /// Remembers the language of a locale such as "de-DE" or "en_US". A language without texts
        /// falls back to English.
        /// </summary>
        public static void SetLanguageFromLocale(string locale)
        {
            var language = DefaultLanguage;
            if (!string.IsNullOrWhiteSpace(locale))
            {
                var code = locale.Trim().Split('-', '_')[0].ToLowerInvariant();
                if (Texts.ContainsKey(code))
                {
                    language = code;
                }
            }

            lock (LanguageLock)
            {
                _language = language;
            }
        }

        /// <summary>
        /// The text of a key in the current language, else in English, else the key itself.
        /// </summary>
        public static string Localize(string key)
        {
            if (key == null)
            {
                return null;
            }

            string language;
            lock (LanguageLock)
            {
                language = _language;
            }

            if (Texts.TryGetValue(language, out var texts) && texts.TryGetValue(key, out var text))
            {
                return text;
            }
            if (Texts[DefaultLanguage].TryGetValue(key, out text))
            {
                return text;
            }
            return key;
        }
    }
}
