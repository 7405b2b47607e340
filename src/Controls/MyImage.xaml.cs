/*
 * Builds a reusable image-plus-caption view. The constructor creates one Image and one Label in
 * code and places them into containers named in the XAML layout. Each bindable property then
 * passes its new value to one of those two children, or to the splitter, through a
 * property-changed callback. The CLR properties only wrap GetValue and SetValue, so all the real
 * work happens in the callbacks. Xamarin.Forms runs a callback only when a value actually changes,
 * so each property's default has to match the state the constructor sets up by hand.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
namespace SongTextBook.Controls
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MyImage : ContentView
    {
        #region Variable
        /// <summary>
        /// The single Image the control shows. The ImageAlign callback moves it between the left
        /// and right slots instead of creating a new one, and being protected lets subclasses reach
        /// it.
        /// </summary>
        protected Image img;
        /// <summary>
        /// Caption label built in the constructor. The Text, TextColor, TextMargin, TextFontSize,
        /// TextAlign and ImageOnly callbacks all write to it.
        /// </summary>
        Label txtLabel;
        TapGestureRecognizer _tapGestureRecognizer;
        #endregion

        #region Property
        /// <summary>
        /// When true, the caption is hidden so only the image remains; false shows it again. The
        /// default false matches the label being visible after construction, so the callback is not
        /// needed at startup.
        /// </summary>
        public static readonly BindableProperty ImageOnlyProperty = BindableProperty.Create(
                                                                        nameof(ImageOnly),
                                                                        typeof(bool),
                                                                        typeof(MyImage),
                                                                        default(bool),
                                                                        BindingMode.TwoWay,
                                                                        null,
                                                                        (bindable, value, newValue) =>
                                                                        {
                                                                            ((MyImage)bindable).txtLabel.IsVisible = !(bool)newValue;
                                                                        });

        /// <summary>
        /// Shows or hides the splitter element. Its default false never fires this callback, which
        /// is why the constructor hides the splitter itself.
        /// </summary>
        public static readonly BindableProperty IsSplitterVisibleProperty = BindableProperty.Create(
                                                                        nameof(IsSplitterVisible),
                                                                        typeof(bool),
                                                                        typeof(MyImage),
                                                                        default(bool),
                                                                        BindingMode.TwoWay,
                                                                        null,
                                                                        (bindable, value, newValue) =>
                                                                        {
                                                                            ((MyImage)bindable).SpliterCtrl.IsVisible = (bool)newValue;
                                                                        });

        /// <summary>
        /// Toggles the image's visibility separately from the caption. The default true matches a
        /// newly created Image, so the constructor needs no extra step for it.
        /// </summary>
        public static readonly BindableProperty IsImageVisibleProperty = BindableProperty.Create(
                                                                        nameof(IsImageVisible),
                                                                        typeof(bool),
                                                                        typeof(MyImage),
                                                                        true,
                                                                        BindingMode.TwoWay,
                                                                        null,
                                                                        (bindable, value, newValue) =>
                                                                        {
                                                                            ((MyImage)bindable).img.IsVisible = (bool)newValue;
                                                                        });

        /// <summary>
        /// Margin around the image, copied onto the Image's own Margin whenever the bound value
        /// changes.
        /// </summary>
        public static readonly BindableProperty ImageMarginProperty = BindableProperty.Create(
                                                                        nameof(ImageMargin),
                                                                        typeof(Thickness),
                                                                        typeof(MyImage),
                                                                        default(Thickness),
                                                                        BindingMode.OneWay,
                                                                        null,
                                                                        (bindable, value, newValue) =>
                                                                        {
                                                                            var mc = (MyImage)bindable;

                                                                            // A null value falls back to a zero Thickness
                                                                            // instead of reaching the unboxing cast.
                                                                            if (newValue != null)
                                                                                mc.img.Margin = (Thickness)newValue;
                                                                            else
                                                                                mc.img.Margin = new Thickness(0);
                                                                        });
        
        /// <summary>
        /// Places the image relative to the caption. The default Left matches the constructor,
        /// which already puts the image in the left slot, so the default never needs the callback.
        /// </summary>
        public static readonly BindableProperty ImageAlignProperty = BindableProperty.Create(
                                                                        nameof(ImageAlign),
                                                                        typeof(ShowImageAlign),
                                                                        typeof(MyImage),
                                                                        ShowImageAlign.Left,
                                                                        BindingMode.TwoWay,
                                                                        null,
                                                                        (bindable, value, newValue) =>
                                                                        {
                                                                            var mc = (MyImage)bindable;
                                                                            // Vertical centring is applied again on every
                                                                            // change, so the image stays centred whichever slot
                                                                            // it lands in.
                                                                            mc.img.VerticalOptions = LayoutOptions.Center;
                                                                            // Top is the only value that stacks vertically; Left
                                                                            // and Right keep a horizontal row. For example,
                                                                            // Right gives Horizontal here, and the switch below
                                                                            // then moves the image into the right slot.
                                                                            mc.ImgContainer.Orientation = (ShowImageAlign)newValue == ShowImageAlign.Top ? StackOrientation.Vertical : StackOrientation.Horizontal;
                                                                            switch ((ShowImageAlign)newValue)
                                                                            {
                                                                                case ShowImageAlign.Left:
                                                                                // Left and Top share the left slot; Top differs only
                                                                                // through the vertical orientation set just above.
                                                                                case ShowImageAlign.Top:
                                                                                    mc.LeftImgContainer.Content = mc.img;
                                                                                    // Emptying the other slot keeps the one Image
                                                                                    // instance in a single container at a time.
                                                                                    mc.RightImgContainer.Content = null;
                                                                                    break;
                                                                                case ShowImageAlign.Right:
                                                                                    // Mirror of the Left case: the image moves to the
                                                                                    // right slot and the left slot is emptied.
                                                                                    mc.RightImgContainer.Content = mc.img;
                                                                                    mc.LeftImgContainer.Content = null;
                                                                                    break;
                                                                            }
                                                                        });

        /// <summary>
        /// Assigning the string to Image.Source goes through Xamarin.Forms' implicit
        /// string-to-ImageSource conversion, so either a file name or an absolute URI can be bound.
        /// </summary>
        public static readonly BindableProperty ImageSourceProperty = BindableProperty.Create(
                                                                        nameof(ImageSource),
                                                                        typeof(string),
                                                                        typeof(MyImage),
                                                                        "",
                                                                        BindingMode.OneWay,
                                                                        null,
                                                                        (bindable, value, newValue) =>
                                                                        {
                                                                            ((MyImage)bindable).img.Source = (string)newValue;
                                                                        });

        /// <summary>
        /// The default is Style.AppFontColor, the colour the label starts with. This callback runs
        /// only when the value changes, so the caption colour changes only once TextColor is set to
        /// another colour.
        /// </summary>
        public static readonly BindableProperty TextColorProperty = BindableProperty.Create(
                                                                        nameof(TextColor),
                                                                        typeof(Color),
                                                                        typeof(MyImage),
                                                                        SongTextBook.Style.AppFontColor,
                                                                        BindingMode.TwoWay,
                                                                        null,
                                                                        (bindable, value, newValue) =>
                                                                        {
                                                                            ((MyImage)bindable).txtLabel.TextColor = (Color)newValue;
                                                                        });

        /// <summary>
        /// Caption text. The label is updated only through this callback, never read back.
        /// </summary>
        public static readonly BindableProperty TextProperty = BindableProperty.Create(
                                                                        nameof(Text),
                                                                        typeof(string),
                                                                        typeof(MyImage),
                                                                        "",
                                                                        BindingMode.OneWay,
                                                                        null,
                                                                        (bindable, value, newValue) =>
                                                                        {
                                                                            var mc = (MyImage)bindable;

                                                                            // Null or empty strings are skipped, so the label
                                                                            // keeps the last text it was given. For example,
                                                                            // setting "Verse 1" and then "" still shows "Verse
                                                                            // 1".
                                                                            if (newValue != null && !string.IsNullOrEmpty(newValue.ToString()))
                                                                            {
                                                                                mc.txtLabel.Text = (string)newValue;
                                                                            }
                                                                        });

        /// <summary>
        /// Margin around the caption label, with the same null-to-zero fallback as ImageMargin.
        /// </summary>
        public static readonly BindableProperty TextMarginProperty = BindableProperty.Create(
                                                                        nameof(TextMargin),
                                                                        typeof(Thickness),
                                                                        typeof(MyImage),
                                                                        default(Thickness),
                                                                        BindingMode.OneWay,
                                                                        null,
                                                                        (bindable, value, newValue) =>
                                                                        {
                                                                            var mc = (MyImage)bindable;

                                                                            if (newValue != null)
                                                                                mc.txtLabel.Margin = (Thickness)newValue;
                                                                            else
                                                                                mc.txtLabel.Margin = new Thickness(0);
                                                                        });

        /// <summary>
        /// Caption font size, default 12. The callback copies any non-null value to the label's
        /// FontSize.
        /// </summary>
        public static readonly BindableProperty TextFontSizeProperty = BindableProperty.Create(
                                                                        nameof(TextFontSize),
                                                                        typeof(double),
                                                                        typeof(MyImage),
                                                                        12d,
                                                                        BindingMode.OneWay,
                                                                        null,
                                                                        (bindable, value, newValue) =>
                                                                        {
                                                                            var mc = (MyImage)bindable;

                                                                            if (newValue != null)
                                                                                mc.txtLabel.FontSize = (double)newValue;
                                                                        });

        /// <summary>
        /// Maps the control's own alignment enum onto the label's HorizontalTextAlignment: Left
        /// becomes Start, Center stays Center, Right becomes End. The default Left matches the
        /// Start alignment the constructor gives the label.
        /// </summary>
        public static readonly BindableProperty TextAlignProperty = BindableProperty.Create(
                                                                        nameof(TextAlign),
                                                                        typeof(TextCtrlAlign),
                                                                        typeof(MyImage),
                                                                        TextCtrlAlign.Left,
                                                                        BindingMode.TwoWay,
                                                                        null,
                                                                        (bindable, value, newValue) =>
                                                                        {
                                                                            var mc = (MyImage)bindable;

                                                                            switch ((TextCtrlAlign)newValue)
                                                                            {
                                                                                case TextCtrlAlign.Left:
                                                                                    // Start and End follow the layout's flow direction
                                                                                    // rather than fixed screen sides.
                                                                                    mc.txtLabel.HorizontalTextAlignment = TextAlignment.Start;
                                                                                    break;
                                                                                case TextCtrlAlign.Center:
                                                                                    mc.txtLabel.HorizontalTextAlignment = TextAlignment.Center;
                                                                                    break;
                                                                                case TextCtrlAlign.Right:
                                                                                    mc.txtLabel.HorizontalTextAlignment = TextAlignment.End;
                                                                                    break;
                                                                            }
                                                                        });
        #endregion

        /// <summary>
        /// Image positions accepted by ImageAlign. Top is handled as the left slot combined with
        /// vertical stacking.
        /// </summary>
        public enum ShowImageAlign 
        {
            Left,
            Right,
            Top
        }

        /// <summary>
        /// Caption alignments accepted by TextAlign; its callback translates them to Xamarin.Forms
        /// TextAlignment values.
        /// </summary>
        public enum TextCtrlAlign
        { 
            Left,
            Center,
            Right
        }
               
        /// <summary>
        /// This and each CLR property below only forward to SetValue or GetValue, so setting a
        /// value from code, XAML or a binding all runs the same change callback.
        /// </summary>
        public bool ImageOnly
        {
            set => SetValue(ImageOnlyProperty, value);
            get => (bool)GetValue(ImageOnlyProperty);
        }

        public bool IsSplitterVisible
        {
            set => SetValue(IsSplitterVisibleProperty, value);
            get => (bool)GetValue(IsSplitterVisibleProperty);
        }

        public bool IsImageVisible
        {
            set => SetValue(IsImageVisibleProperty, value);
            get => (bool)GetValue(IsImageVisibleProperty);
        }


        public Thickness ImageMargin
        {
            set => SetValue(ImageMarginProperty, value);
            get => (Thickness)GetValue(ImageMarginProperty);
        }

        /// <summary>
        /// Setting this moves the image between slots only when the new value differs from the
        /// stored one, since an unchanged value fires no callback.
        /// </summary>
        public ShowImageAlign ImageAlign
        {
            set => SetValue(ImageAlignProperty, value);
            get => (ShowImageAlign)GetValue(ImageAlignProperty);
        }

        /// <summary>
        /// Holds the raw string; the conversion to an image source happens only inside the
        /// callback.
        /// </summary>
        public string ImageSource
        {
            set => SetValue(ImageSourceProperty, value);
            get => (string)GetValue(ImageSourceProperty);
        }

        public Color TextColor
        {
            set => SetValue(TextColorProperty, value);
            get => (Color)GetValue(TextColorProperty);
        }

        public string Text
        {
            set => SetValue(TextProperty, value);
            get => (string)GetValue(TextProperty);
        }

        public Thickness TextMargin
        {
            set => SetValue(TextMarginProperty, value);
            get => (Thickness)GetValue(TextMarginProperty);
        }

        public double TextFontSize
        {
            set => SetValue(TextFontSizeProperty, value);
            get => (double)GetValue(TextFontSizeProperty);
        }

        public TextCtrlAlign TextAlign
        {
            set => SetValue(TextAlignProperty, value);
            get => (TextCtrlAlign)GetValue(TextAlignProperty);
        }

        /// <summary>
        /// The constructor builds the child views and brings them into line with the defaults of
        /// properties whose callbacks will not fire for those defaults.
        /// </summary>
        public MyImage()
        {
            // InitializeComponent must come first: it creates the XAML-named elements
            // (LeftImgContainer, RightImgContainer, ImgContainer, SpliterCtrl, LabelContainer)
            // that the following lines and the callbacks use.
            InitializeComponent();
            
            // The image is created before any property can change, because the callbacks cast the
            // bindable object and use img directly.
            img = new Image();
            // The image starts in the left slot to match ImageAlign's default, since that default
            // alone never runs the re-parenting callback.
            LeftImgContainer.Content = img; //Position is Left as default
            // Needed because IsSplitterVisible's default false never triggers its callback.
            // Without this line the splitter would keep whatever visibility the XAML gives it.
            SpliterCtrl.IsVisible = false;

            // The label expands to take the width left beside the image and is centred vertically.
            // Long captions are cut at the end with an ellipsis instead of wrapping onto more
            // lines.
            txtLabel = new Label {
                 HorizontalOptions = LayoutOptions.StartAndExpand,
                 HorizontalTextAlignment = TextAlignment.Start,
                 VerticalOptions = LayoutOptions.Center,
                 VerticalTextAlignment = TextAlignment.Center,
                 LineBreakMode = LineBreakMode.TailTruncation,
                 TextColor = SongTextBook.Style.AppFontColor
            };

            // Once the label is placed, the layout is complete, and the property callbacks only
            // update img, txtLabel and the splitter in place.
            LabelContainer.Content = txtLabel;
        }
    }
}
