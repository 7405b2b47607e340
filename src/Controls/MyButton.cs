/*
 * Makes a MyImage act as a button. Image is copied into the inherited ImageSource, and ImageSize
 * sets img's width and height requests. A tap and a direct call to Click both pass through the
 * same CanExecute check before Execute, with the same parameter.
 */
using System.Windows.Input;
using Xamarin.Forms;

namespace SongTextBook.Controls
{
    /// <summary>
    /// A MyImage that runs its command with its parameter when tapped.
    /// </summary>
    public class MyButton : MyImage
    {
        /// <summary>
        /// Each change copies the string into ImageSource; the default "" is never copied, since no
        /// change fires for it.
        /// </summary>
        public static readonly BindableProperty ImageProperty = BindableProperty.Create(
            nameof(Image), typeof(string), typeof(MyButton), "",
            propertyChanged: (bindable, value, newValue) => ((MyButton)bindable).ImageSource = (string)newValue);

        /// <summary>
        /// The -1 default never reaches img, so img keeps its own size until ImageSize is set.
        /// ImageSize 32 sets both requests to 32.
        /// </summary>
        public static readonly BindableProperty ImageSizeProperty = BindableProperty.Create(
            nameof(ImageSize), typeof(double), typeof(MyButton), -1d,
            propertyChanged: (bindable, value, newValue) =>
            {
                var button = (MyButton)bindable;
                button.img.WidthRequest = (double)newValue;
                button.img.HeightRequest = (double)newValue;
            });

        public static readonly BindableProperty CommandProperty = BindableProperty.Create(
            nameof(Command), typeof(ICommand), typeof(MyButton), null);

        /// <summary>
        /// The same value is given to CanExecute and to Execute.
        /// </summary>
        public static readonly BindableProperty CommandParameterProperty = BindableProperty.Create(
            nameof(CommandParameter), typeof(object), typeof(MyButton), null);

        public string Image
        {
            set => SetValue(ImageProperty, value);
            get => (string)GetValue(ImageProperty);
        }

        public double ImageSize
        {
            set => SetValue(ImageSizeProperty, value);
            get => (double)GetValue(ImageSizeProperty);
        }

        public ICommand Command
        {
            set => SetValue(CommandProperty, value);
            get => (ICommand)GetValue(CommandProperty);
        }

        public object CommandParameter
        {
            set => SetValue(CommandParameterProperty, value);
            get => GetValue(CommandParameterProperty);
        }

        public MyButton()
        {
            var tap = new TapGestureRecognizer();
            // Taps go through Click, so code that calls Click runs exactly what a tap runs.
            tap.Tapped += (sender, e) => Click();
            GestureRecognizers.Add(tap);
        }

        /// <summary>
        /// Runs the command when it can run with the parameter.
        /// </summary>
        public void Click()
        {
            // CanExecute is asked on every tap; a null command, or one that refuses the parameter,
            // makes the tap do nothing.
            if (Command != null && Command.CanExecute(CommandParameter))
                Command.Execute(CommandParameter);
        }
    }
}
