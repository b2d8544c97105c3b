using System.Collections.Generic;

namespace Shared.Client.Resources
{
    /// <summary>
    /// Looks up texts by key. Only English texts exist, so every locale gets English.
    /// </summary>
    public static class I18NHelper
    {
        private static readonly Dictionary<string, string> Texts = new Dictionary<string, string>
        {
            { "Warning.SignOutAfterIdle", "You have been signed out because the device was idle for too long." }
        };

        public static string Language { get; private set; } = "en";

        public static void SetLanguageFromLocale(string locale)
        {
            Language = string.IsNullOrWhiteSpace(locale) ? "en" : locale.Trim();
        }

        /// <summary>
        /// The text of a key; an unknown key is returned as it is.
        /// </summary>
        public static string Localize(string key)
        {
            return key != null && Texts.TryGetValue(key, out var text) ? text : key;
        }
    }
}
