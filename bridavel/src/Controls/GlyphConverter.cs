/*
 * Turns an icon name string into a glyph by passing it to FontAwesomeProCollections.GetIcon.
 */
using System;
using System.Globalization;
using Xamarin.Forms;

namespace bridavel.Controls
{
    public class GlyphConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return FontAwesomeProCollections.GetIcon((string)value);
        }
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Conversion back is unsupported, so bindings using this converter must not write
            // back.
            throw new NotImplementedException();
        }

    }
}
