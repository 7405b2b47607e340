/*
 * Reusable Xamarin.Forms view whose layout is defined in XAML, compiled ahead and built when
 * constructed.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Plugin.Settings;
using Plugin.Settings.Abstractions;

namespace SongTextBook.Controls
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SongEditor : ContentView
    {
        public SongEditor()
        {
            // Builds the XAML-declared children; named elements stay null before this call.
            InitializeComponent();
        }
    }
}
