using System.IO;
using System.Reflection;
using SongTextBook.Contracts;
using SongTextBook.Resources;

namespace SongTextBook.Helpers
{
    public static class ResourceUtils
    {
        /// <summary>
        /// The embedded resource in the current language, else in the default one; null if neither exists.
        /// </summary>
        public static Stream GetLocalizedResourceStream(ILocalizationService localizationService, string resourceName)
        {
            var assembly = typeof(AppResources).GetTypeInfo().Assembly;
            return assembly.GetManifestResourceStream(localizationService.GetLocalizedFileName(resourceName))
                ?? assembly.GetManifestResourceStream(localizationService.GetLocalizedFileName(resourceName, true));
        }
    }
}
