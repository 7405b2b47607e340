/*
 * Builds a colour picker from three sliders, one each for red, green and blue, each ranging from 0
 * to 255 and paired with a label that shows its value as two hex digits. Moving a slider stores
 * the value in the matching field, refreshes its label and rebuilds SelectedColor from all three
 * fields, so the bound source sees every change. Setting InitColor parses a hex colour and moves
 * the sliders, and that change flows back out through the same ValueChanged handlers. The
 * constructor builds the sliders before anything can set InitColor, because the InitColor callback
 * writes to them directly.
 */
using Xamarin.Forms;

namespace SongTextBook.Controls
{
    public class MyColorPicker : ContentView
    {
        Slider SliderRed, SliderGreen, SliderBlue;

        Label LblRed, LblBlue, LblGreen;

        /// <summary>
        /// Last value from the red slider, from 0 to 255. It starts at 0 and is combined with green
        /// and blue in GetCurrentColor.
        /// </summary>
        double red;

        double green;

        double blue;

        public static readonly BindableProperty InitColorProperty =
          BindableProperty.Create("InitColor", typeof(string), typeof(MyColorPicker), string.Empty, BindingMode.OneWay,
              propertyChanged: (bindable, value, newValue) =>
              {
                  // Skips null or empty input and a value that matches the previous one as text,
                  // so clearing the binding leaves the sliders where they are.
                  if (!string.IsNullOrEmpty((string)newValue) && value.ToString() != newValue.ToString())
                  {
                      var colorPicker = (MyColorPicker)bindable;
                      // Colour components come back between 0 and 1, so each one is scaled by 255
                      // to fit the slider range; for "#FF0000" the sliders go to 255, 0 and 0.
                      // Each slider that actually changes raises ValueChanged, which updates its
                      // field, its label and SelectedColor.
                      var color = Color.FromHex((string)newValue);
                      colorPicker.SliderRed.Value = color.R * 255;
                      colorPicker.SliderGreen.Value = color.G * 255;
                      colorPicker.SliderBlue.Value = color.B * 255;
                  }
              }
          );

        /// <summary>
        /// The control writes this on construction and on every slider move, and the TwoWay mode
        /// lets a bound source receive the picked colour.
        /// </summary>
        public static readonly BindableProperty SelectedColorProperty =
          BindableProperty.Create("SelectedColor", typeof(string), typeof(MyColorPicker), string.Empty, BindingMode.TwoWay);

        public string InitColor { get => (string)GetValue(InitColorProperty); set => SetValue(InitColorProperty, value); }

        public string SelectedColor { get => (string)GetValue(SelectedColorProperty); set => SetValue(SelectedColorProperty, value); }

        public MyColorPicker()
        {
            CreateUI();
            // Publishes the starting colour built from the fields, which are all still 0, so
            // SelectedColor has a value before any slider moves.
            GetCurrentColor();
        }

        private void SliderRed_ValueChanged(object sender, ValueChangedEventArgs e)
        {
            red = e.NewValue;
            // The cast truncates the slider's double, so 200.7 is shown as C8.
            LblRed.Text = ((int)e.NewValue).ToString("X2");
            GetCurrentColor();
        }

        private void SliderGreen_ValueChanged(object sender, ValueChangedEventArgs e)
        {
            green = e.NewValue;
            LblGreen.Text = ((int)e.NewValue).ToString("X2");
            GetCurrentColor();
        }

        private void SliderBlue_ValueChanged(object sender, ValueChangedEventArgs e)
        {
            blue = e.NewValue;
            LblBlue.Text = ((int)e.NewValue).ToString("X2");
            GetCurrentColor();
        }

        private void GetCurrentColor()
        {
            // Combines the three stored components rather than reading the sliders, so it relies
            // on each handler updating its field first.
            SelectedColor = Helpers.Common.ConvertToHex(red, green, blue);
        }

        private void CreateUI()
        {
            // Sliders take their starting values from the fields, which are all 0 at this point.
            SliderRed = new Slider
            {
                ThumbColor = Color.Red,
                MinimumTrackColor = Color.Red,
                MaximumTrackColor = Color.Black,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Maximum = 255,
                Minimum = 0,
                Value = red
            };

            SliderBlue = new Slider
            {
                ThumbColor = Color.Blue,
                MinimumTrackColor = Color.Blue,
                MaximumTrackColor = Color.Black,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Maximum = 255,
                Minimum = 0,
                Value = green
            };

            SliderGreen = new Slider
            {
                ThumbColor = Color.Green,
                MinimumTrackColor = Color.Green,
                MaximumTrackColor = Color.Black,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Maximum = 255,
                Minimum = 0,
                Value = blue
            };

            // Handlers are attached after the starting values are set, so building the sliders
            // never runs GetCurrentColor; the constructor calls it once instead.
            SliderRed.ValueChanged += SliderRed_ValueChanged;
            SliderGreen.ValueChanged += SliderGreen_ValueChanged;
            SliderBlue.ValueChanged += SliderBlue_ValueChanged;

            LblRed = new Label { TextColor = Color.White, Text = ((int)red).ToString("X2"), HorizontalTextAlignment = TextAlignment.Center };
            LblGreen = new Label { TextColor = Color.White, Text = ((int)green).ToString("X2"), HorizontalTextAlignment = TextAlignment.Center };
            LblBlue = new Label { TextColor = Color.White, Text = ((int)blue).ToString("X2"), HorizontalTextAlignment = TextAlignment.Center };

            // Stacks one row per channel, in the order red, green, blue, with each row holding a
            // slider followed by its hex label.
            Content = new StackLayout
            {
                Orientation = StackOrientation.Vertical,
                Padding = 12,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                Children = {
                    new StackLayout
                    {
                        Orientation = StackOrientation.Horizontal,
                        HorizontalOptions = LayoutOptions.FillAndExpand,
                        Children = {
                            SliderRed, LblRed
                        }
                    },
                    new StackLayout
                    {
                        Orientation = StackOrientation.Horizontal,
                        HorizontalOptions = LayoutOptions.FillAndExpand,
                        Children = {
                            SliderGreen, LblGreen
                        }
                    },
                    new StackLayout
                    {
                        Orientation = StackOrientation.Horizontal,
                        HorizontalOptions = LayoutOptions.FillAndExpand,
                        Children = {
                            SliderBlue, LblBlue
                        }
                    }
                }
            };
        }
    }
}
