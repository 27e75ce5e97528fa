/*
 * Shows a single recipe as a modal page: the constructor loads the recipe by id, records it in the
 * recent-views list, adjusts iOS safe-area padding, may show an interstitial ad, and then builds
 * the display. The display is the image, the title, the favourite icons, up to three category
 * labels and five content views, each given the same recipe object. Later, scrolling fades in the
 * title bar, and the buttons open the large image, close the page or toggle the favourite. The
 * recipe is fetched before any of the other steps run, because both the recents update and the
 * display read from it.
 */
using System;
using System.Collections.Generic;
using Xamarin.Forms;

using Xamarin.Forms.Xaml;
using Rg.Plugins.Popup.Services;
using System.Threading.Tasks;
using Xamarin.Essentials;
using System.Linq;
using Xamarin.Forms.PlatformConfiguration;
using Xamarin.Forms.PlatformConfiguration.iOSSpecific;

namespace bridavel.Recipes
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class NewViewRecipe : ContentPage
    {

        /// <summary>
        /// Id passed in by the caller; it is used only to look up the recipe.
        /// </summary>
        private int recipeId;
        /// <summary>
        /// Recipe shared by every method on the page; makeFavourite changes its bIsFav flag in
        /// place.
        /// </summary>
        private recipeItem individualRecipe;
        public NewViewRecipe(int id)
        {
            InitializeComponent();
            recipeId = id;

            ParallaxScrollView.Scrolled += ParallaxScrollViewOnScrolled;

            individualRecipe = App.getRecipe(recipeId);
            updateRecents();
            if (Xamarin.Forms.Device.RuntimePlatform == Xamarin.Forms.Device.iOS)
            {
                // The top inset goes into the title bar's padding, so the bar's background extends
                // under the status area. The other insets go to the page itself, with the top set
                // to zero so it is not applied twice.
                Thickness safeArea = DependencyService.Get<IHelperClasses>().SafeArea();
                
                if (safeArea.Top > 0 )
                {
                    
                    titleBar.Padding = new Thickness(0, safeArea.Top, 0, 0);
                    safeArea.Top = 0;
                    this.Padding = safeArea;
                    
                }
                else
                {
                    // Without a reported top inset, a fixed 20-unit pad keeps the title clear of
                    // the status bar.
                    titleBar.Padding = new Thickness(0, 20, 0, 0);
                }
               
            }

            if (App.ParseMethods.showAdverts())
            {
                Boolean bShow = false;
                // The stored counter cycles 0, 1, 2. Starting from a stored 0, the page saves 1,
                // then 2, and on the third view it resets to 0 and shows the ad, so the
                // interstitial appears on every third view.
                int iViewsTillInter = bridavel.Extras.CookSettings.AppSettings.GetValueOrDefault("ViewsTillInter", 0);
                if (iViewsTillInter == 2)
                {
                    iViewsTillInter = 0;
                    bShow = true;
                }
                else
                    iViewsTillInter++;


                bridavel.Extras.CookSettings.AppSettings.AddOrUpdateValue("ViewsTillInter", iViewsTillInter);

                // Anonymous users get the interstitial on every view, whatever the counter says.
                // The counter is still advanced for them.
                if (App.ParseMethods.IsUserAnon())
                {
                    bShow = true;
                }
                if (bShow)
                {
                    // The ad call is posted to the main thread and not awaited, so the constructor
                    // carries on building the page while the ad loads.
                    MainThread.BeginInvokeOnMainThread(async () =>
                    {
                        await DependencyService.Get<AdMobInterView>().Show();
                    });
                }
            }


            setupDisplay();
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
        }

        private void setupDisplay()
        {
            string imagePath = App.ParseMethods.pathForRecipe(individualRecipe.id);
            RecipeImage.Source = ImageSource.FromFile(imagePath);
            titleBarText.Text = individualRecipe.title;

            // The page shows exactly one of the two icons, and makeFavourite repeats the same swap
            // after a toggle.
            if (individualRecipe.bIsFav)
            {
                IsFav.IsVisible = true;
                IsNotFav.IsVisible = false;
            }
            else
            {
                IsFav.IsVisible = false;
                IsNotFav.IsVisible = true;
            }

            recipeTitle.Text = individualRecipe.title;
            setupCategorys();




            // The order in which these views are added is the order they appear top to bottom in
            // mainContent.
            mainContent.Children.Add(new newIntroContentView(individualRecipe));
            mainContent.Children.Add(new newObtetixntsContentView(individualRecipe));
            mainContent.Children.Add(new newMethodView(individualRecipe));
            mainContent.Children.Add(new newTipsContentView(individualRecipe));
            mainContent.Children.Add(new newOutroContentView(individualRecipe));
        }

        /// <summary>
        /// Keeps a '|'-separated list of recipe ids, most recent first, capped at eight entries.
        /// For example, viewing 7 with "3|7|9" removes 7 and reinserts it at the front, giving
        /// "7|3|9". Viewing 5 with eight ids already stored drops the last id and puts 5 first.
        /// </summary>
        private void updateRecents()
        {
            int iRecentCount;
            string[] recentStrings = null;
            string recentsString = App.ParseMethods.getRecentsString();
            // An empty stored string is treated as no recents, so the Split below cannot produce a
            // single empty entry.
            if (recentsString.Length < 1)
            {
                iRecentCount = 0;
            }
            else
            {
                recentStrings = recentsString.Split('|');
                iRecentCount = recentStrings.Count();
            }

            if (iRecentCount == 0)
            {
                recentStrings = new string[] { individualRecipe.id.ToString() };
            }
            else if (iRecentCount > 0 && recentStrings != null)
            {
                System.Collections.Generic.List<string> asList = recentStrings.ToList();
                bool bAlreadyInList = false;
                int iMaxRecents = 8;

                for (int i = 0; i < asList.Count(); i++)
                {
                    if(asList[i] == individualRecipe.id.ToString())
                    {
                        // Only the first match is removed; the loop breaks at once so the index
                        // does not run past the shortened list.
                        asList.RemoveAt(i);
                        bAlreadyInList = true;
                        break;
                    }
                }


                // A recipe already in the list was just removed, so reinserting it keeps the count
                // the same and needs no eviction.
                if (asList.Count() < iMaxRecents || bAlreadyInList)
                {
                    asList.Insert(0, individualRecipe.id.ToString());
                }
                else
                {
                    asList.RemoveAt(asList.Count - 1);
                    asList.Insert(0, individualRecipe.id.ToString());
                }

                recentStrings = asList.ToArray();
            }

            recentsString = string.Join("|",recentStrings.ToArray());
            App.ParseMethods.setRecentsString(recentsString);
        }
        private void ParallaxScrollViewOnScrolled(object sender, ScrolledEventArgs e)
        {
            // Green title-bar colour given as 0–255 components, divided by 255 below because
            // FromRgba takes doubles in the 0–1 range.
            double red = 67;
            double green = 160;
            double blue = 71;
            double opacity;

            // At 300 or more the bar is fully opaque. Below that, alpha rises linearly with
            // ScrollY over 236 units: for example, ScrollY 118 gives 255 × 0.5 = 127.5, which is
            // alpha 0.5.
            if (e.ScrollY >= 300)
            {
                opacity = 255;
            }
            else
            {
                double scalingFactor = 236;
                double tempOpacity = e.ScrollY / scalingFactor;
                opacity = 255 * tempOpacity;
            }

            titleBar.BackgroundColor = Color.FromRgba(red / 255, green / 255, blue / 255, opacity / 255);
            titleBarText.TextColor = Color.FromRgba(255, 255, 255, opacity / 255);

        }
        /// <summary>
        /// Opens the recipe image at full size in a popup, using the same file path that
        /// setupDisplay loads.
        /// </summary>
        private async void Expand_Clicked(object sender, EventArgs e)
        {



            string imagePath = App.ParseMethods.pathForRecipe(individualRecipe.id);

            await PopupNavigation.Instance.PushAsync(new BigImage(imagePath), true);

        }
        /// <summary>
        /// The page is expected to have been pushed modally, so closing it pops the modal stack.
        /// </summary>
        private async void Back_Clicked(object sender, EventArgs e)
        {
            await Navigation.PopModalAsync();

        }

        private async void Fav_Clicked(object sender, EventArgs e)
        {
            await makeFavourite();

        }

        private async Task makeFavourite()
        {
           
            // Anonymous users cannot store favourites. Accepting the prompt resets favourites,
            // logs out, opens the login modal and clears all app settings, which also resets the
            // ad view counter. Either answer returns without toggling the favourite.
            if (App.ParseMethods.IsUserAnon())
            {
                bool result = await DisplayAlert("Not Logged In", "Sorry to use this feature you need to be logged into the app, do you want to do that now ?", "Yes Please!", "No Thanks");

                if (result)
                {


                    App.ResetFavs();
                    await App.ParseMethods.LogoutAsync();
                    await Navigation.PushModalAsync(new LoginToAppModal());
                    bridavel.Extras.CookSettings.AppSettings.Clear();
                    await Task.Delay(500);

                }
                
                return;
            }

            App.ParseMethods.LogEvent("ViewRecipeMakeFavourite");

            // The toggle is applied to the in-memory recipe first and then saved, so the icon swap
            // below reflects the new value.
            individualRecipe.bIsFav = !individualRecipe.bIsFav;
            App.ParseMethods.setRecipeFavourite(individualRecipe.id, individualRecipe.bIsFav);


            if (individualRecipe.bIsFav)
            {
                IsFav.IsVisible = true;
                IsNotFav.IsVisible = false;
            }
            else
            {
                IsFav.IsVisible = false;
                IsNotFav.IsVisible = true;
            }
        }

        /// <summary>
        /// Turns the recipe's raw tags into display labels, keeping their original order, and shows
        /// at most three of them. Tags that match none of the listed strings are ignored, and the
        /// comparison is case-sensitive.
        /// </summary>
        private void setupCategorys()
        {

            FrontPageDataSource.GetTagList(true, true);
            //at this point the taglist is fully populated 

            List<string> catList = new List<string>();
            foreach (string item in individualRecipe.tags)
            {

                if (item == "mydietburble")
                {
                    catList.Add("90 Day CYO");
                }
                else if (item == "carbrefuel")
                {
                    catList.Add("Carb Refuel");
                }
                else if (item == "lowcarb")
                {
                    catList.Add("Low Carb");
                }
                else if (item == "vegetarian")
                {
                    catList.Add("Vegetarian");
                }
                else if (item == "vegan")
                {
                    catList.Add("Vegan");
                }
                else if (item == "Gluten Free")
                {
                    catList.Add("Gluten Free");
                }
                else if (item == "Dairy free")
                {
                    catList.Add("Dairy Free");
                }
                else if (item == "Fakeaway")
                {
                    catList.Add("Fakeaway");
                }
                else if (item == "Snacks")
                {
                    catList.Add("Snacks");
                }
                else if (item == "Breakfast")
                {
                    catList.Add("Breakfast");
                }
                else if (item == "Lunch")
                {
                    catList.Add("Lunch");
                }
                else if (item == "Dinner")
                {
                    catList.Add("Dinner");
                }
            }

            // All three labels start hidden, so a recipe with no matching tags shows none.
            leftCategory.IsVisible = false;
            middleCategory.IsVisible = false;
            rightCategory.IsVisible = false;


            if (catList.Count == 0)
                return;
            else
            {
                if(catList.Count >3)
                {
                    int i = 0;

                    // Each pass removes the next label in a fixed priority order: Breakfast first,
                    // then Lunch, Dinner, Snacks and so on up to Carb Refuel. The counter advances
                    // even when that label is not present. For example, [Vegan, Low Carb,
                    // Breakfast, Lunch] loses Breakfast on the first pass and stops at three.
                    // After eleven passes, any remaining extras are removed from the end.
                    while (catList.Count > 3)
                    {
                        if(i == 0)
                            catList.Remove("Breakfast");
                        else if(i == 1)
                            catList.Remove("Lunch");
                        else if (i == 2)
                            catList.Remove("Dinner");
                        else if (i == 3)
                            catList.Remove("Snacks");
                        else if (i == 4)
                            catList.Remove("Fakeaway");
                        else if (i == 5)
                            catList.Remove("Dairy Free");
                        else if (i == 6)
                            catList.Remove("Gluten Free");
                        else if (i == 7)
                            catList.Remove("Vegan");
                        else if (i == 8)
                            catList.Remove("Vegetarian");
                        else if (i == 9)
                            catList.Remove("Low Carb");
                        else if (i == 10)
                            catList.Remove("Carb Refuel");
                        else
                            catList.RemoveAt(catList.Count - 1);

                        i++;
                    }
                }

                // The first label takes the middle slot, the second the left and the third the
                // right, so a single label appears centred.
                middleCategory.IsVisible = true;
                middleCategoryText.Text = catList[0];

                if (catList.Count >= 2)
                {
                    leftCategory.IsVisible = true;
                    leftCategoryText.Text = catList[1];
                }


                if (catList.Count >= 3)
                {
                    rightCategory.IsVisible = true;
                    rightCategoryText.Text = catList[2];
                }




            }



        }


    }
}
