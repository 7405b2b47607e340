// Stand-in for Rg.Plugins.Popup: a popup page is shown as an ordinary (modal) page.
using Xamarin.Forms;

namespace Rg.Plugins.Popup.Enums
{
    [System.Flags]
    public enum PaddingSide
    {
        Left = 1,
        Top = 2,
        Right = 4,
        Bottom = 8,
        All = Left | Top | Right | Bottom
    }
}

namespace Rg.Plugins.Popup.Pages
{
    public class PopupPage : ContentPage
    {
        public bool HasSystemPadding { get; set; }

        public bool HasKeyboardOffset { get; set; }

        public Enums.PaddingSide SystemPaddingSides { get; set; }
    }
}
