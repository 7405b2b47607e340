/*
 * Shows an image and a label in a row, with the label bound to LabelText. IsSelected picks which
 * of two Style images shows, and its propertyChanged keeps the image in step. Click flips
 * IsSelected before it runs the command, so the command sees the new value.
 */
using System.Windows.Input;
using Xamarin.Forms;

namespace SongTextBook.Controls
{
    /// <summary>
    /// A check image with a caption. A tap toggles IsSelected, which binds both ways, and then
    /// runs the command.
    /// </summary>
    public class MyCheckBox : ContentView
    {
        public static readonly BindableProperty LabelTextProperty = BindableProperty.Create(
            nameof(LabelText), typeof(string), typeof(MyCheckBox), null);

        /// <summary>
        /// TwoWay by default, so a tap's toggle writes back to the bound view-model property
        /// without any Mode in markup.
        /// </summary>
        public static readonly BindableProperty IsSelectedProperty = BindableProperty.Create(
            nameof(IsSelected), typeof(bool), typeof(MyCheckBox), false, BindingMode.TwoWay,
            propertyChanged: (bindable, value, newValue) => ((MyCheckBox)bindable).UpdateImage());

        public static readonly BindableProperty CommandProperty = BindableProperty.Create(
            nameof(Command), typeof(ICommand), typeof(MyCheckBox), null);

        public string LabelText { get => (string)GetValue(LabelTextProperty); set => SetValue(LabelTextProperty, value); }
        public bool IsSelected { get => (bool)GetValue(IsSelectedProperty); set => SetValue(IsSelectedProperty, value); }
        public ICommand Command { get => (ICommand)GetValue(CommandProperty); set => SetValue(CommandProperty, value); }

        private readonly Image _image;

        public MyCheckBox()
        {
            _image = new Image { VerticalOptions = LayoutOptions.Center };
            var label = new Label { TextColor = SongTextBook.Style.AppFontColor, VerticalOptions = LayoutOptions.Center };
            label.SetBinding(Label.TextProperty, new Binding(nameof(LabelText), source: this));
            Content = new StackLayout { Orientation = StackOrientation.Horizontal, Children = { _image, label } };
            var tap = new TapGestureRecognizer();
            tap.Tapped += (sender, e) => Click();
            GestureRecognizers.Add(tap);
            // The false default fires no propertyChanged, so without this call no image would show
            // until the first toggle.
            UpdateImage();
        }

        public void Click()
        {
            // Flipping first means the two-way binding has already updated the view model when the
            // command runs.
            IsSelected = !IsSelected;
            // Unlike MyButton, the command gets a null parameter for both CanExecute and Execute.
            if (Command != null && Command.CanExecute(null))
                Command.Execute(null);
        }

        private void UpdateImage()
        {
            _image.Source = IsSelected ? SongTextBook.Style.SelectedImg : SongTextBook.Style.UnSelectedImg;
        }
    }
}
