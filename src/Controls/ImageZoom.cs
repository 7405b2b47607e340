/*
 * The ImgSource property feeds a file image into the inner Image. The pinch handler records the
 * scale when a gesture starts, so each running update multiplies that saved scale rather than the
 * last update's.
 */
using System;
using Xamarin.Forms;

namespace SongTextBook.Controls
{
    /// <summary>
    /// Shows a local image given by its file path; pinching zooms it between 1 and 4 times.
    /// </summary>
    public class ImageZoom : ContentView
    {
        public static readonly BindableProperty ImgSourceProperty = BindableProperty.Create(
            nameof(ImgSource), typeof(string), typeof(ImageZoom), null,
            propertyChanged: (bindable, value, newValue) => ((ImageZoom)bindable)._image.Source = ImageSource.FromFile((string)newValue));

        public string ImgSource
        {
            get => (string)GetValue(ImgSourceProperty);
            set => SetValue(ImgSourceProperty, value);
        }

        private readonly Image _image = new Image { Aspect = Aspect.AspectFit };
        /// <summary>
        /// Starts at 1, the unscaled size, until the first pinch begins.
        /// </summary>
        private double _startScale = 1;

        public ImageZoom()
        {
            Content = _image;
            var pinch = new PinchGestureRecognizer();
            pinch.PinchUpdated += (sender, e) =>
            {
                // Example: a pinch started at scale 2 with factor 1.5 gives 3. Factor 3 gives 6,
                // clamped to 4, and factor 0.3 gives 0.6, clamped to 1. Other statuses leave the
                // scale as it is.
                if (e.Status == GestureStatus.Started)
                    _startScale = _image.Scale;
                else if (e.Status == GestureStatus.Running)
                    _image.Scale = Math.Max(1, Math.Min(4, _startScale * e.Scale));
            };
            GestureRecognizers.Add(pinch);
        }
    }
}
