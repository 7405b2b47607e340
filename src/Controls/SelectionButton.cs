using System.Windows.Input;
using SongTextBook.Model;
using Xamarin.Forms;

namespace SongTextBook.Controls
{
    /// <summary>
    /// A letter button of the song index; a click runs ScrollToSongCommand with the group's first song.
    /// </summary>
    public class SelectionButton : Button
    {
        public Song FirstSongInList { get; set; }

        public ICommand ScrollToSongCommand { get; set; }

        public SelectionButton()
        {
            TextColor = SongTextBook.Style.ButtonTextColor;
            ResetBackgroundColor();
            Clicked += (sender, e) =>
            {
                SetSelected();
                ScrollToSongCommand?.Execute(FirstSongInList);
            };
        }

        public void ResetBackgroundColor()
        {
            BackgroundColor = SongTextBook.Style.SelectionButtonBGColor;
        }

        public void SetSelected()
        {
            BackgroundColor = SongTextBook.Style.SelectionButtonSelectBGColor;
        }
    }
}
