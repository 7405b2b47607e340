/*
 * Keeps a few app-wide values in one JSON file. The file is read once, when the service is built;
 * after that every getter reads the in-memory copy, and every setter writes the whole object back
 * at once. The language setter also applies the chosen language to the localization service after
 * saving.
 */
using System;
using System.IO;
using System.Linq;
using Newtonsoft.Json;
using SongTextBook.Contracts;

namespace SongTextBook.Services
{
    /// <summary>
    /// App settings kept in a JSON file in the app's personal folder. The stored language is
    /// applied when the service is built and whenever it changes.
    /// </summary>
    public class AppSettingsService : IAppSettingsService
    {
        /// <summary>
        /// The shape written to the JSON file. FirstLaunch starts true, so a missing file, or a
        /// file without that field, counts as a first launch.
        /// </summary>
        private class Values
        {
            public bool FirstLaunch { get; set; } = true;
            public bool TermsOfUseAgreement { get; set; }
            public bool PrivacyAgreement { get; set; }
            public string Language { get; set; }
            public int LastCheckBuyFullVersion { get; set; }
        }

        private readonly ILocalizationService _localizationService;
        private readonly Values _values;

        /// <summary>
        /// Computed on each use; SpecialFolderOption.Create makes the personal folder if it is
        /// missing before the path is built.
        /// </summary>
        private static string FilePath => Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal, Environment.SpecialFolderOption.Create), "AppSettings.json");

        public AppSettingsService(ILocalizationService localizationService)
        {
            _localizationService = localizationService;
            // With no file yet, the defaults in Values are used and nothing is written until the
            // first setter runs.
            _values = File.Exists(FilePath) ? JsonConvert.DeserializeObject<Values>(File.ReadAllText(FilePath)) : new Values();
            // Makes the stored language current at start-up; a null or unknown stored code leaves
            // the service's current language as it was.
            ApplyLanguage();
        }

        public bool FirstLaunchValue
        {
            get => _values.FirstLaunch;
            set { _values.FirstLaunch = value; Save(); }
        }

        public bool TermsOfUseAgreementValue
        {
            get => _values.TermsOfUseAgreement;
            set { _values.TermsOfUseAgreement = value; Save(); }
        }

        public bool PrivacyAgreementValue
        {
            get => _values.PrivacyAgreement;
            set { _values.PrivacyAgreement = value; Save(); }
        }

        public string LanguageValue
        {
            get => _values.Language;
            // Saved before it is applied, so the file holds the new code even if it matches no
            // supported language.
            set { _values.Language = value; Save(); ApplyLanguage(); }
        }

        public int LastCheckBuyFullVersion
        {
            get => _values.LastCheckBuyFullVersion;
            set { _values.LastCheckBuyFullVersion = value; Save(); }
        }

        /// <summary>
        /// Matches on the two-letter ISO code. For example, "cs" picks the Czech entry, while "de"
        /// matches nothing and changes nothing.
        /// </summary>
        private void ApplyLanguage()
        {
            var language = _localizationService.SupportedLanguages
                .FirstOrDefault(l => l.CultureInfo.TwoLetterISOLanguageName == _values.Language);
            if (language != null)
                _localizationService.CurrentLanguage = language;
        }

        private void Save()
        {
            // Overwrites the file with all values every time, so one setter call persists the
            // others too.
            File.WriteAllText(FilePath, JsonConvert.SerializeObject(_values));
        }
    }
}
