/*
 * Maps a bool binding to one of two colours, ColorForTrue or ColorForFalse.
 */
using System;
using System.Globalization;
using Xamarin.Forms;

namespace bridavel.Controls
{
    public partial class ColorConverter : IValueConverter
    {
        public Color ColorForTrue { get; set; }
        public Color ColorForFalse { get; set; }

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // The value must be a bool; null or any other type throws on this cast.
            bool s = (bool)value;
            if (s)
                return ColorForTrue;
            return ColorForFalse;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
