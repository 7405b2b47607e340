/*
 * Composes a caption Label above a MyEntry and forwards its own bindable properties to them
 * through bindings whose source is this control. A page binds to MyTextEntry, and the inner parts
 * follow. Text is the only property that also flows back: the entry's edits update Text, and
 * Text's two-way default carries them on to the page. The caption row shows only when LabelText is
 * non-empty.
 */
using Xamarin.Forms;

namespace SongTextBook.Controls
{
    /// <summary>
    /// A MyEntry with a caption above it. Text binds both ways by default.
    /// </summary>
    public class MyTextEntry : ContentView
    {
        /// <summary>
        /// Two-way by default, so typed text reaches the view model without a Mode in markup.
        /// </summary>
        public static readonly BindableProperty TextProperty = BindableProperty.Create(
            nameof(Text), typeof(string), typeof(MyTextEntry), null, BindingMode.TwoWay);

        public static readonly BindableProperty PlaceholderProperty = BindableProperty.Create(
            nameof(Placeholder), typeof(string), typeof(MyTextEntry), null);

        /// <summary>
        /// Visibility is set on every change: "Name" shows the caption, while null or "" hides it.
        /// </summary>
        public static readonly BindableProperty LabelTextProperty = BindableProperty.Create(
            nameof(LabelText), typeof(string), typeof(MyTextEntry), null,
            propertyChanged: (bindable, value, newValue) => ((MyTextEntry)bindable).Label.IsVisible = !string.IsNullOrEmpty((string)newValue));

        /// <summary>
        /// Color.Default leaves the entry's own colors as they are until a color is set.
        /// </summary>
        public static readonly BindableProperty TextColorProperty = BindableProperty.Create(
            nameof(TextColor), typeof(Color), typeof(MyTextEntry), Color.Default);

        public static readonly BindableProperty TextFieldBackgroundColorProperty = BindableProperty.Create(
            nameof(TextFieldBackgroundColor), typeof(Color), typeof(MyTextEntry), Color.Default);

        public static readonly BindableProperty KeyboardProperty = BindableProperty.Create(
            nameof(Keyboard), typeof(Keyboard), typeof(MyTextEntry), Keyboard.Default);

        /// <summary>
        /// False by default, which the converter turns into a clear button that never shows.
        /// </summary>
        public static readonly BindableProperty IsClearButtonVisibleProperty = BindableProperty.Create(
            nameof(IsClearButtonVisible), typeof(bool), typeof(MyTextEntry), false);

        public string Text { get => (string)GetValue(TextProperty); set => SetValue(TextProperty, value); }
        public string Placeholder { get => (string)GetValue(PlaceholderProperty); set => SetValue(PlaceholderProperty, value); }
        public string LabelText { get => (string)GetValue(LabelTextProperty); set => SetValue(LabelTextProperty, value); }
        public Color TextColor { get => (Color)GetValue(TextColorProperty); set => SetValue(TextColorProperty, value); }
        public Color TextFieldBackgroundColor { get => (Color)GetValue(TextFieldBackgroundColorProperty); set => SetValue(TextFieldBackgroundColorProperty, value); }
        public Keyboard Keyboard { get => (Keyboard)GetValue(KeyboardProperty); set => SetValue(KeyboardProperty, value); }
        public bool IsClearButtonVisible { get => (bool)GetValue(IsClearButtonVisibleProperty); set => SetValue(IsClearButtonVisibleProperty, value); }

        /// <summary>
        /// Public, so outside code can reach the inner caption and field directly.
        /// </summary>
        public Label Label { get; }
        public MyEntry Entry { get; }

        public MyTextEntry()
        {
            // Hidden at start, because the null LabelText default fires no propertyChanged to hide
            // it.
            Label = new Label { TextColor = SongTextBook.Style.AppFontColor, IsVisible = false };
            Label.SetBinding(Label.TextProperty, new Binding(nameof(LabelText), source: this));
            Entry = new MyEntry();
            // The explicit TwoWay carries typing from the entry back into Text; the other bindings
            // only push values down.
            Entry.SetBinding(Xamarin.Forms.Entry.TextProperty, new Binding(nameof(Text), BindingMode.TwoWay, source: this));
            Entry.SetBinding(Xamarin.Forms.Entry.PlaceholderProperty, new Binding(nameof(Placeholder), source: this));
            Entry.SetBinding(Xamarin.Forms.Entry.TextColorProperty, new Binding(nameof(TextColor), source: this));
            Entry.SetBinding(VisualElement.BackgroundColorProperty, new Binding(nameof(TextFieldBackgroundColor), source: this));
            Entry.SetBinding(InputView.KeyboardProperty, new Binding(nameof(Keyboard), source: this));
            // The bool is mapped to a ClearButtonVisibility value by the converter.
            Entry.SetBinding(Xamarin.Forms.Entry.ClearButtonVisibilityProperty, new Binding(nameof(IsClearButtonVisible), source: this,
                converter: new ClearButtonConverter()));
            // The Label is added first, so the caption sits above the field, 2 units apart.
            Content = new StackLayout { Spacing = 2, Children = { Label, Entry } };
        }

        private class ClearButtonConverter : IValueConverter
        {
            /// <summary>
            /// Only a true bool gives WhileEditing; false, null or any other value gives Never.
            /// </summary>
            public object Convert(object value, System.Type targetType, object parameter, System.Globalization.CultureInfo culture) =>
                value is bool b && b ? ClearButtonVisibility.WhileEditing : ClearButtonVisibility.Never;

            /// <summary>
            /// The inverse: WhileEditing gives true, and any other value gives false.
            /// </summary>
            public object ConvertBack(object value, System.Type targetType, object parameter, System.Globalization.CultureInfo culture) =>
                value is ClearButtonVisibility v && v == ClearButtonVisibility.WhileEditing;
        }
    }
}
