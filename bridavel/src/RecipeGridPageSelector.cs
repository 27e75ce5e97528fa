/*
 * Chooses a flow list cell template from the static RecipeGrid.tabViewMode. It ignores the item
 * and the column, so every cell uses the same layout until the mode changes.
 */
using FFImageLoading;
using FFImageLoading.Forms;
using FFImageLoading.Transformations;
using Plugin.Settings;
using bridavel.Recipes;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;


namespace bridavel
{
    public class RecipeGridPageSelector : DLToolkit.Forms.Controls.FlowTemplateSelector
    {
        /// <summary>
        /// Each template is built once per selector and reused for every cell.
        /// </summary>
        readonly DataTemplate _largeTemplate = new DataTemplate(typeof(RecipeGridLargeView));
        readonly DataTemplate _smallTemplate = new DataTemplate(typeof(RecipeGridSmallview));
        readonly DataTemplate _squareTemplate = new DataTemplate(typeof(RecipeGridGridView));

        protected override DataTemplate OnSelectTemplate(object item, int columnIndex, BindableObject container)
        {
            // Any mode other than LargeGridView or SmallGridView falls through to the
            // RecipeGridGridView template.
            if (RecipeGrid.tabViewMode == RecipeGrid.ViewType.LargeGridView)
                return _largeTemplate;
            else
                if (RecipeGrid.tabViewMode == RecipeGrid.ViewType.SmallGridView)
                    return _smallTemplate;
                else
                    return _squareTemplate;
        }
    }
}
