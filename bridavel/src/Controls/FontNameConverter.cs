/*
 * Picks an icon font family from the first three characters of an icon name.
 */
using System;
using System.Globalization;
using Xamarin.Forms;

namespace bridavel.Controls
{
    public class FontNameConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            string s = (string)value;
            // Names of three characters or fewer, such as "fab" alone, get an empty font name; a
            // null value throws on Length.
            if (s.Length > 3) {
                string prefix = s.Substring(0, 3);
                // The comparison is case-sensitive, so "FAB-x" falls through to the light font.
                if(prefix == "fab")
                {
                    return App.fontawesomeBrands;
                } else if(prefix == "fas")
                {
                    return App.fontawesomeSolid;
                } else if (prefix == "far")
                {
                    return App.fontawesomeRegular;
                } else
                {
                    // Any other prefix, for example "fal-star", falls through to fontawesomeLight.
                    return App.fontawesomeLight;
                }
            }
            return string.Empty;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }

    }
}
