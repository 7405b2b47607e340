/*
 * Draws one song row in code: every inner view is bound with source set to the cell itself, so the
 * row shows whatever is bound to the cell's own properties, whatever its BindingContext is. Text,
 * key and visibility follow their properties through those bindings. Text colour and the check
 * image's picture are set by Update instead. Update runs once in the constructor and again
 * whenever IsSelected, SelectedTextColor or DefaultTextColor changes.
 */
using Xamarin.Forms;

namespace SongTextBook.Controls
{
    /// <summary>
    /// A song row: name, artist and key, a check image while ShowCheckBox, an arrow while
    /// ShowNavigationImage. The text takes SelectedTextColor while IsSelected.
    /// </summary>
    public class SongListViewCell : ViewCell
    {
        /// <summary>
        /// Defaults to -1; the row never shows it, so it only carries the song's Id for whoever
        /// reads the cell.
        /// </summary>
        public static readonly BindableProperty SongIdProperty = BindableProperty.Create(nameof(SongId), typeof(int), typeof(SongListViewCell), -1);
        public static readonly BindableProperty SongNameProperty = BindableProperty.Create(nameof(SongName), typeof(string), typeof(SongListViewCell), null);
        public static readonly BindableProperty ArtistProperty = BindableProperty.Create(nameof(Artist), typeof(string), typeof(SongListViewCell), null);
        public static readonly BindableProperty ChordKeyProperty = BindableProperty.Create(nameof(ChordKey), typeof(string), typeof(SongListViewCell), null);
        /// <summary>
        /// Only this property and the two text colours call Update. Changing IsSelected recolours
        /// all three labels and swaps the check picture in one step.
        /// </summary>
        public static readonly BindableProperty IsSelectedProperty = BindableProperty.Create(nameof(IsSelected), typeof(bool), typeof(SongListViewCell), false,
            propertyChanged: (bindable, value, newValue) => ((SongListViewCell)bindable).Update());
        /// <summary>
        /// Binds to the check image's visibility only. The picture shown while visible still comes
        /// from IsSelected in Update.
        /// </summary>
        public static readonly BindableProperty ShowCheckBoxProperty = BindableProperty.Create(nameof(ShowCheckBox), typeof(bool), typeof(SongListViewCell), false);
        public static readonly BindableProperty ShowNavigationImageProperty = BindableProperty.Create(nameof(ShowNavigationImage), typeof(bool), typeof(SongListViewCell), false);
        public static readonly BindableProperty SelectedTextColorProperty = BindableProperty.Create(nameof(SelectedTextColor), typeof(Color), typeof(SongListViewCell), Color.White,
            propertyChanged: (bindable, value, newValue) => ((SongListViewCell)bindable).Update());
        /// <summary>
        /// Used for the labels whenever IsSelected is false, including before anything is bound.
        /// </summary>
        public static readonly BindableProperty DefaultTextColorProperty = BindableProperty.Create(nameof(DefaultTextColor), typeof(Color), typeof(SongListViewCell), SongTextBook.Style.AppFontColor,
            propertyChanged: (bindable, value, newValue) => ((SongListViewCell)bindable).Update());
        /// <summary>
        /// ViewCell has no background of its own, so this value is passed on to the root grid by a
        /// binding in the constructor.
        /// </summary>
        public static readonly BindableProperty BackgroundColorProperty = BindableProperty.Create(nameof(BackgroundColor), typeof(Color), typeof(SongListViewCell), Color.Transparent);
        /// <summary>
        /// Forwarded to the grid, so the margin moves the whole row's content inside the cell.
        /// </summary>
        public static readonly BindableProperty MarginProperty = BindableProperty.Create(nameof(Margin), typeof(Thickness), typeof(SongListViewCell), default(Thickness));

        public int SongId { get => (int)GetValue(SongIdProperty); set => SetValue(SongIdProperty, value); }
        public string SongName { get => (string)GetValue(SongNameProperty); set => SetValue(SongNameProperty, value); }
        public string Artist { get => (string)GetValue(ArtistProperty); set => SetValue(ArtistProperty, value); }
        public string ChordKey { get => (string)GetValue(ChordKeyProperty); set => SetValue(ChordKeyProperty, value); }
        public bool IsSelected { get => (bool)GetValue(IsSelectedProperty); set => SetValue(IsSelectedProperty, value); }
        public bool ShowCheckBox { get => (bool)GetValue(ShowCheckBoxProperty); set => SetValue(ShowCheckBoxProperty, value); }
        public bool ShowNavigationImage { get => (bool)GetValue(ShowNavigationImageProperty); set => SetValue(ShowNavigationImageProperty, value); }
        public Color SelectedTextColor { get => (Color)GetValue(SelectedTextColorProperty); set => SetValue(SelectedTextColorProperty, value); }
        public Color DefaultTextColor { get => (Color)GetValue(DefaultTextColorProperty); set => SetValue(DefaultTextColorProperty, value); }
        public Color BackgroundColor { get => (Color)GetValue(BackgroundColorProperty); set => SetValue(BackgroundColorProperty, value); }
        public Thickness Margin { get => (Thickness)GetValue(MarginProperty); set => SetValue(MarginProperty, value); }

        /// <summary>
        /// Bold name line; a long name is cut at the end with an ellipsis rather than wrapping,
        /// which keeps every row one name line high.
        /// </summary>
        private readonly Label _name = new Label { FontAttributes = FontAttributes.Bold, LineBreakMode = LineBreakMode.TailTruncation };
        /// <summary>
        /// The smaller artist line under the name, cut at the end in the same way.
        /// </summary>
        private readonly Label _artist = new Label { FontSize = 12, LineBreakMode = LineBreakMode.TailTruncation };
        private readonly Label _key = new Label { VerticalOptions = LayoutOptions.Center };
        /// <summary>
        /// Gets its Source only in Update, so it has no picture until Update first runs.
        /// </summary>
        private readonly Image _check = new Image { VerticalOptions = LayoutOptions.Center };

        public SongListViewCell()
        {
            _name.SetBinding(Label.TextProperty, new Binding(nameof(SongName), source: this));
            _artist.SetBinding(Label.TextProperty, new Binding(nameof(Artist), source: this));
            _key.SetBinding(Label.TextProperty, new Binding(nameof(ChordKey), source: this));
            _check.SetBinding(VisualElement.IsVisibleProperty, new Binding(nameof(ShowCheckBox), source: this));
            // Has no field because nothing changes it after construction; only its visibility
            // follows ShowNavigationImage.
            var arrow = new Image { Source = "arrowright.png", VerticalOptions = LayoutOptions.Center };
            arrow.SetBinding(VisualElement.IsVisibleProperty, new Binding(nameof(ShowNavigationImage), source: this));
            // Four columns: check, text, key, arrow. Only the text column is Star, so it takes the
            // width left after the three Auto columns and its labels truncate inside it.
            var grid = new Grid
            {
                ColumnDefinitions =
                {
                    new ColumnDefinition { Width = GridLength.Auto },
                    new ColumnDefinition { Width = GridLength.Star },
                    new ColumnDefinition { Width = GridLength.Auto },
                    new ColumnDefinition { Width = GridLength.Auto }
                }
            };
            grid.Children.Add(_check, 0, 0);
            // Name and artist are stacked with no spacing between them and share the star column.
            grid.Children.Add(new StackLayout { Spacing = 0, Padding = SongTextBook.Style.CellContentPadding, Children = { _name, _artist } }, 1, 0);
            grid.Children.Add(_key, 2, 0);
            grid.Children.Add(arrow, 3, 0);
            grid.SetBinding(VisualElement.BackgroundColorProperty, new Binding(nameof(BackgroundColor), source: this));
            grid.SetBinding(View.MarginProperty, new Binding(nameof(Margin), source: this));
            // The grid becomes the cell's content; hiding the check or the arrow collapses its
            // Auto column to zero width.
            View = grid;
            // propertyChanged does not fire for default values, so without this call a fresh cell
            // would have uncoloured labels and a check with no picture until one of the three
            // watched properties changed.
            Update();
        }

        /// <summary>
        /// Picks one colour for all three labels. For example, IsSelected true with
        /// SelectedTextColor White gives white name, artist and key. The check picture is chosen by
        /// IsSelected even while the check is hidden.
        /// </summary>
        private void Update()
        {
            var color = IsSelected ? SelectedTextColor : DefaultTextColor;
            _name.TextColor = color;
            _artist.TextColor = color;
            _key.TextColor = color;
            _check.Source = IsSelected ? SongTextBook.Style.SelectedImg : SongTextBook.Style.UnSelectedImg;
        }
    }
}
