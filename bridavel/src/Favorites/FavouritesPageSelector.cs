/*
 * Picks one of three recipe grid cell templates for a flow list from the static
 * FavouritesTab.TabViewMode, read each time an item is laid out. Each selector builds its three
 * templates once and reuses them for every item.
 */
using DLToolkit.Forms.Controls;
using Xamarin.Forms;

namespace bridavel.Favorites
{
    /// <summary>
    /// Favourites page selector.
    /// </summary>
    public class FavouritesPageSelector : FlowTemplateSelector
    {
        readonly DataTemplate _largeTemplate = new DataTemplate(typeof(RecipeGridLargeView));
        readonly DataTemplate _smallTemplate = new DataTemplate(typeof(RecipeGridSmallview));
        readonly DataTemplate _squareTemplate = new DataTemplate(typeof(RecipeGridGridView));

        protected override DataTemplate OnSelectTemplate(object item, int columnIndex, BindableObject container)
        {
            // A value of 0 gives large cells, 1 gives small cells, and any other value gives
            // square cells.
            if (FavouritesTab.TabViewMode == 0)
            {
                return _largeTemplate;
            }
            else if (FavouritesTab.TabViewMode == 1)
            {
                return _smallTemplate;
            }
            else
            {
                return _squareTemplate;
            }
        }

        public FavouritesPageSelector() : base()
        {

        }
    }
}
