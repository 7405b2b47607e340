using System;
using System.Globalization;
using Xamarin.Forms;

namespace SongTextBook.Converters
{
    /// <summary>
    /// Inverts a bool both ways; anything that is not true counts as false.
    /// </summary>
    public class BoolInvertConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return !(value is bool b && b);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return !(value is bool b && b);
        }
    }
}
