/*
 * Declares read-write settings: a first-launch flag, two agreement flags, a language string and an
 * integer purchase-check value.
 */
namespace SongTextBook.Contracts
{
    public interface IAppSettingsService
    {
        bool FirstLaunchValue { get; set; }

        bool TermsOfUseAgreementValue { get; set; }

        bool PrivacyAgreementValue { get; set; }

        string LanguageValue { get; set; }

        int LastCheckBuyFullVersion { get; set; }
    }
}
