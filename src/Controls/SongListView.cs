using Xamarin.Forms;

namespace SongTextBook.Controls
{
    /// <summary>
    /// The song list; grouped, its groups are Grouping&lt;string, Song&gt; and the letter index
    /// shows while IsAlphabeticSelectionVisible is true.
    /// </summary>
    public class SongListView : ListView
    {
        public static readonly BindableProperty IsAlphabeticSelectionVisibleProperty = BindableProperty.Create(
            nameof(IsAlphabeticSelectionVisible), typeof(bool), typeof(SongListView), false);

        public bool IsAlphabeticSelectionVisible
        {
            get => (bool)GetValue(IsAlphabeticSelectionVisibleProperty);
            set => SetValue(IsAlphabeticSelectionVisibleProperty, value);
        }
    }
}
