using System.Collections.Generic;
using SongTextBook.Model;

namespace SongTextBook.Contracts
{
    /// <summary>
    /// Localization for the UI; GetString and GetLocalizedFileName are expected to follow
    /// CurrentLanguage.
    /// </summary>
    public interface ILocalizationService
    {
        /// <summary>
        /// Get or set current language.
        /// </summary>
        /// <value>The language.</value>
        Language CurrentLanguage { get; set; }

        /// <summary>
        /// Supported languages.
        /// </summary>
        /// <value>The supported languages.</value>
        IEnumerable<Language> SupportedLanguages { get; }

        /// <summary>
        /// Get resource string for key.
        /// </summary>
        /// <returns>The localized string.</returns>
        /// <param name="key">Key.</param>
        string GetString(string key);

        /// <summary>
        /// Get localized (for current language) file name.
        /// </summary>
        /// <returns>The localized file name.</returns>
        /// <param name="fileName">File name.</param>
        /// <param name="useDefaultLanguage">If true, use default language.</param>
        string GetLocalizedFileName(string fileName, bool useDefaultLanguage = false);
    }
}
