// Stand-in for Syncfusion.Licensing and Syncfusion.SfPdfViewer.XForms. No key is made or accepted.
namespace Syncfusion.Licensing
{
    public static class SyncfusionLicenseProvider
    {
        /// <summary>Takes the key and validates nothing: no Syncfusion control is licensed by it.</summary>
        public static void RegisterLicense(string licenseKey) { }
    }
}

namespace Syncfusion.SfPdfViewer.XForms
{
    public class Toolbar
    {
        public bool Enabled { get; set; } = true;
    }
}
