/*
 * Draws a group header row as a single label inside a ContentView. Each of its five properties
 * reaches the label or the container through a binding whose source is the cell itself, so setting
 * any of them later updates the row. The label is centred vertically. The bound alignment only
 * sets the horizontal position of the text.
 */
using Xamarin.Forms;

namespace SongTextBook.Controls
{
    /// <summary>
    /// A group header row showing the group's key.
    /// </summary>
    public class SongListViewHeaderCell : ViewCell
    {
        public static readonly BindableProperty HeaderTextProperty = BindableProperty.Create(nameof(HeaderText), typeof(string), typeof(SongListViewHeaderCell), null);
        /// <summary>
        /// White unless set; it is bound straight to the label's text colour.
        /// </summary>
        public static readonly BindableProperty HeaderTextColorProperty = BindableProperty.Create(nameof(HeaderTextColor), typeof(Color), typeof(SongListViewHeaderCell), Color.White);
        public static readonly BindableProperty HeaderTextMarginProperty = BindableProperty.Create(nameof(HeaderTextMargin), typeof(Thickness), typeof(SongListViewHeaderCell), default(Thickness));
        public static readonly BindableProperty HeaderTextAlignProperty = BindableProperty.Create(nameof(HeaderTextAlign), typeof(TextAlignment), typeof(SongListViewHeaderCell), TextAlignment.Start);
        /// <summary>
        /// Goes to the ContentView around the label, because a ViewCell has no background property
        /// of its own.
        /// </summary>
        public static readonly BindableProperty BackgroundColorProperty = BindableProperty.Create(nameof(BackgroundColor), typeof(Color), typeof(SongListViewHeaderCell), Color.Transparent);

        public string HeaderText { get => (string)GetValue(HeaderTextProperty); set => SetValue(HeaderTextProperty, value); }
        public Color HeaderTextColor { get => (Color)GetValue(HeaderTextColorProperty); set => SetValue(HeaderTextColorProperty, value); }
        public Thickness HeaderTextMargin { get => (Thickness)GetValue(HeaderTextMarginProperty); set => SetValue(HeaderTextMarginProperty, value); }
        public TextAlignment HeaderTextAlign { get => (TextAlignment)GetValue(HeaderTextAlignProperty); set => SetValue(HeaderTextAlignProperty, value); }
        public Color BackgroundColor { get => (Color)GetValue(BackgroundColorProperty); set => SetValue(BackgroundColorProperty, value); }

        public SongListViewHeaderCell()
        {
            // Centres the text vertically; horizontal alignment comes from HeaderTextAlign.
            var label = new Label { VerticalTextAlignment = TextAlignment.Center };
            label.SetBinding(Label.TextProperty, new Binding(nameof(HeaderText), source: this));
            label.SetBinding(Label.TextColorProperty, new Binding(nameof(HeaderTextColor), source: this));
            // The margin sits on the label inside the container, so the container's background
            // also fills the margin around the text.
            label.SetBinding(View.MarginProperty, new Binding(nameof(HeaderTextMargin), source: this));
            label.SetBinding(Label.HorizontalTextAlignmentProperty, new Binding(nameof(HeaderTextAlign), source: this));
            // The ContentView is there to carry the background colour behind the label.
            var container = new ContentView { Content = label };
            container.SetBinding(VisualElement.BackgroundColorProperty, new Binding(nameof(BackgroundColor), source: this));
            View = container;
        }
    }
}
