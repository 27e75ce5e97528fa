/*
 * The icon tables that GetIcon reads: the Font Awesome names the app asks for and their characters.
 */
using System.Collections.Generic;

namespace bridavel
{
    public static partial class FontAwesomeProCollections
    {
        /// <summary>
        /// Runs once, before the first use of any static member of FontAwesomeProCollections, so
        /// the lists are filled before GetIcon can read them.
        /// </summary>
        static FontAwesomeProCollections()
        {
            // Each { name, character } pair becomes a two-argument Add call on the list, so an
            // Add(string, char) that accepts these pairs must be reachable for List<IIcon>. All 39
            // names here carry the fas- prefix.
            SolidIcons = new List<IIcon>
            {
                { "fas-align-justify", '\uf039' },
                { "fas-chevron-left", '\uf053' },
                { "fas-circle", '\uf111' },
                { "fas-eraser", '\uf12d' },
                { "fas-expand", '\uf065' },
                { "fas-external-link-square-alt", '\uf360' },
                { "fas-filter", '\uf0b0' },
                { "fas-fire", '\uf06d' },
                { "fas-flag", '\uf024' },
                { "fas-heart", '\uf004' },
                { "fas-info-circle", '\uf05a' },
                { "fas-key", '\uf084' },
                { "fas-leaf", '\uf06c' },
                { "fas-lock", '\uf023' },
                { "fas-minus", '\uf068' },
                { "fas-newspaper", '\uf1ea' },
                { "fas-pencil-alt", '\uf303' },
                { "fas-plus", '\uf067' },
                { "fas-plus-circle", '\uf055' },
                { "fas-plus-square", '\uf0fe' },
                { "fas-question-circle", '\uf059' },
                { "fas-search", '\uf002' },
                { "fas-seedling", '\uf4d8' },
                { "fas-share-alt", '\uf1e0' },
                { "fas-sign-in-alt", '\uf2f6' },
                { "fas-sign-out-alt", '\uf2f5' },
                { "fas-slash", '\uf715' },
                { "fas-sliders-h", '\uf1de' },
                { "fas-star", '\uf005' },
                { "fas-star-exclamation", '\uf2f3' },
                { "fas-sync-alt", '\uf2f1' },
                { "fas-th-large", '\uf009' },
                { "fas-th-list", '\uf00b' },
                { "fas-unlock", '\uf09c' },
                { "fas-unlock-alt", '\uf13e' },
                { "fas-user", '\uf007' },
                { "fas-user-plus", '\uf234' },
                { "fas-user-secret", '\uf21b' },
                { "fas-utensils-alt", '\uf2e6' },
            };

            // Regular names carry the far- prefix, just as the solid, light and brand lists use
            // fas-, fal- and fab-. Because the prefixes differ, no name appears in more than one
            // list.
            RegularIcons = new List<IIcon>
            {
                { "far-burrito", '\uf7ed' },
                { "far-carrot", '\uf787' },
                { "far-chart-pie", '\uf200' },
                { "far-cheeseburger", '\uf7f1' },
                { "far-dragon", '\uf6d5' },
                { "far-egg-fried", '\uf7fc' },
                { "far-envelope-open", '\uf2b6' },
                { "far-fish", '\uf578' },
                { "far-french-fries", '\uf803' },
                { "far-hand-point-left", '\uf0a5' },
                { "far-hand-point-right", '\uf0a4' },
                { "far-hand-point-up", '\uf0a6' },
                { "far-lemon", '\uf094' },
                { "far-pepper-hot", '\uf816' },
                { "far-pie", '\uf705' },
                { "far-pizza", '\uf817' },
                { "far-pizza-slice", '\uf818' },
                { "far-popcorn", '\uf819' },
                { "far-salad", '\uf81e' },
                { "far-sandwich", '\uf81f' },
                { "far-soup", '\uf823' },
                { "far-star", '\uf005' },
                { "far-thumbs-up", '\uf164' },
                { "far-times-circle", '\uf057' },
                { "far-trash-alt", '\uf2ed' },
                { "far-usd-circle", '\uf2e8' },
            };

            // The same character can appear in several lists: the star entries of the solid,
            // regular and light lists share one, and the times-circle entries here and in the
            // regular list share another. Which glyph shows therefore depends on the font file the
            // renderer loads for the name, not on the character alone.
            LightIcons = new List<IIcon>
            {
                { "fal-bread-loaf", '\uf7eb' },
                { "fal-bread-slice", '\uf7ec' },
                { "fal-cow", '\uf6c8' },
                { "fal-star", '\uf005' },
                { "fal-times-circle", '\uf057' },
                { "fal-wheat", '\uf72d' },
            };

            // Brand names are filled in the same way as the other three lists, one character per
            // name.
            BrandIcons = new List<IIcon>
            {
                { "fab-facebook", '\uf09a' },
                { "fab-first-order", '\uf2b0' },
                { "fab-google", '\uf1a0' },
                { "fab-instagram", '\uf16d' },
                { "fab-youtube", '\uf167' },
            };
        }
    }
}
