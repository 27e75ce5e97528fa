/*
 * Turns an icon key such as "fas-x" into a font-icon image by reading its first three characters
 * as a style prefix. The prefix selects a font family, and GetIcon looks the full key up in the
 * matching icon list to get its glyph. ImageSource combines both with a color into a
 * FontImageSource, and IconImage wraps that in an Image. The Droid and iOS variants apply the same
 * prefix rules but return font file names or font names instead.
 */
using System.Collections.Generic;
using Xamarin.Forms;

namespace bridavel
{
    public static partial class FontAwesomeProCollections
    {
        /// <summary>
        /// Icon lists that GetIcon searches; the key's prefix picks which one.
        /// </summary>
        public static IList<IIcon> SolidIcons { get; }

        public static IList<IIcon> RegularIcons { get; }

        public static IList<IIcon> LightIcons { get; }

        public static IList<IIcon> BrandIcons { get; }

        public static Image IconImage(string toUse, Color colorToUse, int size)
        {
            Image image = new Image();

            // Size only sets the minimum width; the glyph's font size is left at the
            // FontImageSource default.
            image.MinimumWidthRequest = size;

            image.Source = ImageSource(toUse, colorToUse);

            return image;
        }

        public static FontImageSource ImageSource(string toUse, Color colorToUse)
        {
            return new FontImageSource
            {
                FontFamily = GetFont(toUse),
                Glyph = GetIcon(toUse),
                Color = colorToUse
            };
        }

        public static string GetFont(string toFind)
        {
            var s = toFind;

            // Keys of three characters or fewer, such as "fas", have no name after the prefix and
            // map to an empty family.
            if (s.Length > 3)
            {
                var pre = s.Substring(0, 3);

                if (pre == "fab")
                    return App.fontawesomeBrands;
                if (pre == "fas")
                    return App.fontawesomeSolid;
                // Any prefix other than fab, fas or far, for example "xyz-a", falls through to the
                // light font.
                if (pre == "far")
                    return App.fontawesomeRegular;
                else
                    return App.fontawesomeLight;
            }
            else
            {
                return string.Empty;
            }
        }

        /// <summary>
        /// Uses the same prefix rules as GetFont but returns font file names, with light as the
        /// fallback.
        /// </summary>
        public static string GetFontShortDroid(string toFind)
        {
            var s = toFind;

            if (s.Length > 3)
            {
                var pre = s.Substring(0, 3);

                if (pre == "fab")
                    return "iconize-fontawesome-pro-brands.ttf";
                if (pre == "fas")
                    return "iconize-fontawesome-pro-solid.ttf";
                if (pre == "far")
                    return "iconize-fontawesome-pro-regular.ttf";
                else
                    return "iconize-fontawesome-pro-light.ttf";
            }
            else
            {
                return string.Empty;
            }
        }

        /// <summary>
        /// Uses the same prefix rules as GetFont but returns font names, with light as the
        /// fallback.
        /// </summary>
        public static string GetFontShortIOS(string toFind)
        {
            var s = toFind;

            if (s.Length > 3)
            {
                var pre = s.Substring(0, 3);

                if (pre == "fab")
                    return "FontAwesome5Brands-Regular";
                if (pre == "fas")
                    return "FontAwesome5Pro-Solid";
                if (pre == "far")
                    return "FontAwesome5Pro-Regular";
                else
                    return "FontAwesome5Pro-Light";
            }
            else
            {
                return string.Empty;
            }
        }


        public static string GetIcon(string toFind)
        {
            // Null or short keys give an empty glyph, matching GetFont's empty family for the same
            // input.
            if (toFind != null && toFind.Length > 3)
            {
                var pre = toFind.Substring(0, 3);

                IList<IIcon> toUse = null;

                if (pre == "fab")
                {
                    toUse = BrandIcons;
                }
                else if (pre == "fas")
                {
                    toUse = SolidIcons;
                }
                else if (pre == "far")
                {
                    toUse = RegularIcons;
                }
                else
                {
                    // Unrecognized prefixes search the light list, matching GetFont's light
                    // fallback.
                    toUse = LightIcons;
                }

                if (toUse != null)
                {
                    // Linear scan that returns the first entry whose key equals the whole input
                    // exactly, including case.
                    foreach (var ickey in toUse)
                    {
                        if (ickey.Key == toFind)
                        {
                            return string.Format("{0}", ickey.Character);
                        }
                    }
                }

                // "?" means a well-formed key that is not in its list, or a list that is null,
                // unlike the empty string returned for keys that are too short.
                return "?";
            }
            else
            {
                return string.Empty;
            }
        }
    }
}
