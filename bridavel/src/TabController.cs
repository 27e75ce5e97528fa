/*
 * The app's tabs: recipes, favourites, the shopping list and extras, each in its own
 * NavigationPage so its pages can push further pages. It publishes itself and the tab pages on
 * App for the code that reaches them from elsewhere.
 */
using bridavel.Extras;
using bridavel.Favorites;
using Xamarin.Forms;

namespace bridavel
{
    public class TabController : CustomTabbedPage
    {
        public TabController()
        {
            App.tabController = this;
            App.recipeTab = new RecipeTab();
            App.favouritesTab = new FavouritesTab();
            App.myShoppingTab = new TodoList();

            Children.Add(new NavigationPage(App.recipeTab) { Title = "Recipes" });
            Children.Add(new NavigationPage(App.favouritesTab) { Title = "Favourites" });
            Children.Add(new NavigationPage(App.myShoppingTab) { Title = "Shopping List" });
            Children.Add(new NavigationPage(new ExtrasTab()) { Title = "Extras" });
        }
    }
}
