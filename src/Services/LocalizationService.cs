/*
 * Holds the app's current language. Setting it points the resource lookups and the UI culture at
 * that language. GetString and GetLocalizedFileName both read CurrentLanguage, so they follow the
 * latest change.
 */
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using SongTextBook.Contracts;
using SongTextBook.Model;
using SongTextBook.Resources;

namespace SongTextBook.Services
{
    /// <summary>
    /// The languages AppResources ships (English, the default, and Czech). The current language
    /// is the culture AppResources reads.
    /// </summary>
    public class LocalizationService : ILocalizationService
    {
        /// <summary>
        /// Stays null until a language is set; the getter then falls back to the first entry.
        /// </summary>
        private Language _currentLanguage;

        public IEnumerable<Language> SupportedLanguages { get; } = new List<Language>
        {
            new Language { CultureInfo = new CultureInfo("en") },
            new Language { CultureInfo = new CultureInfo("cs") }
        };

        public Language CurrentLanguage
        {
            // The first supported language, English, is used as long as nothing has been set.
            get => _currentLanguage ?? SupportedLanguages.First();
            set
            {
                _currentLanguage = value;
                // Sets the resource culture and the UI culture both for the current thread and for
                // threads created later.
                AppResources.Culture = value.CultureInfo;
                CultureInfo.DefaultThreadCurrentUICulture = value.CultureInfo;
                CultureInfo.CurrentUICulture = value.CultureInfo;
            }
        }

        public string GetString(string key)
        {
            // Looks the key up in the current language's resources.
            return AppResources.ResourceManager.GetString(key, CurrentLanguage.CultureInfo);
        }

        /// <summary>
        /// "Name.ext" becomes "Name.cs.ext" in Czech; the default language keeps the name.
        /// </summary>
        public string GetLocalizedFileName(string fileName, bool useDefaultLanguage = false)
        {
            var language = CurrentLanguage.CultureInfo.TwoLetterISOLanguageName;
            // A directory part is lost in the localized form, because only the bare name and the
            // extension are kept. For example, "Help.html" with Czech gives "Help.cs.html", and
            // with English, or useDefaultLanguage true, stays "Help.html".
            if (useDefaultLanguage || language == SupportedLanguages.First().CultureInfo.TwoLetterISOLanguageName)
                return fileName;
            return Path.GetFileNameWithoutExtension(fileName) + "." + language + Path.GetExtension(fileName);
        }
    }
}
