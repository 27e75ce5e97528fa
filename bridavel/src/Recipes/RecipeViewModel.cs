/*
 * Declares an empty view model with only a parameterless constructor.
 */
using Xamarin.Forms;

namespace bridavel.Recipes
{
    public class RecipeViewModel
    {
        public RecipeViewModel()
        {
            
        }
    }
}
