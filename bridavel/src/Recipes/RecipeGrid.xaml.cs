/*
 * A recipe list page that builds a FlowListView in code and places it, with an optional banner
 * advert, in the XAML grid. Pages are made through the static Create methods, which run a
 * constructor and then Initialize; the constructor chosen decides whether the first list comes
 * from a search string or from tag filters. Later changes arrive as MessagingCenter messages from
 * the filter popup, the search popup and the list items. OnAppearing subscribes to them and
 * OnDisappearing drops them, and each reloads gridViewModel and resets the title and filter bar.
 * tagFilters, searchString and searchVisible hold the state every handler reads, while the static
 * tabViewMode is the layout, shared by all instances and saved in settings.
 */
using bridavel.Extras;
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using System.IO;
using System.Windows.Input;
using DLToolkit.Forms.Controls;
using Rg.Plugins.Popup.Services;
using static bridavel.Extras.CookSettings;
using bridavel.Premium;
using Xamarin.Essentials;

namespace bridavel.Recipes
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class RecipeGrid : ContentPage
    {
        /// <summary>
        /// Set by the search constructor and read by setupMainDisplay to load search results first;
        /// Initialize clears it and bSetupNormal once the display is built.
        /// </summary>
        private bool bSetupSearch;

        /// <summary>
        /// Current layout, 0 to 2, shared by every RecipeGrid; 2 is the multi-column grid that
        /// ViewType leaves unnamed, and it is the default when no value is saved.
        /// </summary>
        public static int tabViewMode;

        public static class ViewType
        {
            public const int LargeGridView = 0;
            public const int SmallGridView = 1;
        }

        public ICommand ItemTappedCommand { get; private set; }

        private int selectedRecipeId;

        string[] tagFilters;

        private AdMobBannerView advertView;

        /// <summary>
        /// Blocks a second tap while newItemSelected is still awaiting its alert or navigation.
        /// </summary>
        private bool bLaunchingRecipe;

        RecipeTagViewModel tagModel;
        private bool bSetupNormal;

        private string searchFilter;

        private FlowListView flView;

        private string searchString;

        /// <summary>
        /// Initialize builds the list and tag chips, so a page made only with the constructor shows
        /// no list and its tagModel stays null.
        /// </summary>
        public static async Task<RecipeGrid> Create(string[] tagFilterPassed, string searchFilterPassed)
        {
            var myClass = new RecipeGrid(tagFilterPassed, searchFilterPassed);
            await myClass.Initialize();
            return myClass;
        }

        readonly RecipeGridViewModel gridViewModel;

        /// <summary>
        /// True while the list shows search results; it switches the filter bar between chips and a
        /// Clear Search prompt, and changes what a tap on that prompt does.
        /// </summary>
        private bool searchVisible;

        public RecipeGrid(string[] tagFilterPassed, string searchFilterPassed)
        {
            gridViewModel = new RecipeGridViewModel();
            this.InitializeComponent();
            tagFilters = tagFilterPassed;
            searchFilter = searchFilterPassed;
            bSetupNormal = false;
            bSetupSearch = true;
            searchString = searchFilter;
        }

        public static async Task<RecipeGrid> Create(string[] tagFilterPassed)
        {
            var myClass = new RecipeGrid(tagFilterPassed);
            await myClass.Initialize();
            return myClass;
        }

        public RecipeGrid(string[] tagFilterPassed)
        {
            gridViewModel = new RecipeGridViewModel();
            this.InitializeComponent();
            tagFilters = tagFilterPassed;
            searchFilter = string.Empty;
            bSetupNormal = true;
            bSetupSearch = false;
            searchString = string.Empty;
        }

        private void makeAdvert()
        {
            if (App.ParseMethods.showAdverts())
            {
                advertView = new AdMobBannerView()
                {
                    WidthRequest = 320,
                    HeightRequest = 60
                };
            }
            else
            {
                advertView = null;
            }
        }

        private void makeFlowList()
        {
            // Every setting here is applied once, when the list is made, so a new tabViewMode
            // needs a new list (see SwitchViews). Example: mode 2 gives 2 columns on a phone and 4
            // on a tablet; modes 0 and 1 give one column.
            flView = new FlowListView();
            if (tabViewMode == 2)
            {
                if (Device.Idiom == TargetIdiom.Tablet)
                {
                    flView.FlowColumnCount = 4;
                }
                else
                {
                    flView.FlowColumnCount = 2;
                }
            }
            else
            {
                flView.FlowColumnCount = 1;
            }
            flView.HasUnevenRows = true;
            flView.FlowColumnTemplate = new RecipeGridPageSelector();
            flView.FlowItemsSource = gridViewModel.list;
            flView.BackgroundColor = Color.FromHex("#EEEEEE");
            // Only the small-list mode, 1, shows row separators.
            if (tabViewMode == ViewType.LargeGridView)
            {
                flView.SeparatorVisibility = SeparatorVisibility.None;
                flView.SeparatorColor = Color.Black;
            }
            else if (tabViewMode == ViewType.SmallGridView)
            {
                flView.SeparatorVisibility = SeparatorVisibility.Default;
                flView.SeparatorColor = Color.Black;
            }
            else
            {
                flView.SeparatorVisibility = SeparatorVisibility.None;
                flView.SeparatorColor = Color.Black;
            }
            // ItemTappedCommand must already exist when this runs, which is why Initialize assigns
            // it before calling makeFlowList.
            flView.FlowItemTappedCommand = ItemTappedCommand;
            bLaunchingRecipe = false;
            return;
        }

        private async Task newItemSelected()
        {
            // A tap while an earlier one is still being handled is dropped; the flag is cleared
            // only after the awaited alert or page push returns.
            if (bLaunchingRecipe) return;
            bLaunchingRecipe = true;
            
            var tappedModel = (RecipeGridViewModel.ItemModel) flView.FlowLastTappedItem;
            // A locked recipe offers the premium purchase page instead of opening.
            if (tappedModel.bLocked)
            {
                if(await this.DisplayAlert(AppResources.Recipe_Locked,
                    AppResources.Recipe_Locked_Subs,
                    AppResources.Yes_Please,
                    AppResources.No_Thanks))
                {
                    App.ParseMethods.LogEvent("RecipeGridLockedYesToPurchase");
                    await Navigation.PushAsync(new PurchasePremium());
                }
                else
                {
                    App.ParseMethods.LogEvent("RecipeGridLockedNoToPurchase");
                }
            }
            else
            {
                App.launchPremium = false;
                await Navigation.PushModalAsync(new NewViewRecipe(tappedModel.recipeId));
            }

            bLaunchingRecipe = false;
            return;
        }

        async Task Initialize()
        {
            // 2 is used when no layout has been saved.
            tabViewMode = CookSettings.AppSettings.GetValueOrDefault("recipeViewMode", 2);

            // setup the tapped command
            ItemTappedCommand = new Command(async () =>
            {
                await newItemSelected();

            });

            makeAdvert();

            makeFlowList();
            // The list goes in grid row 2 and the advert, when adverts are shown, in row 3.
            if (advertView != null)
            {
                gridLayout.Children.Add(advertView, 0, 3);
            }

            gridLayout.Children.Add(flView, 0, 2);

            // One constructor flag is always true, so this runs once per page; SwitchViews(true)
            // only sets the layout icon without cycling the mode.
            if (bSetupNormal || bSetupSearch)
            {
                SwitchViews(true);
                setupMainDisplay();
                // Cleared only after setupMainDisplay, which still reads bSetupSearch to choose
                // between search and tag results.
                bSetupNormal = false;
                bSetupSearch = false;
            }

            await Task.Delay(10);
            return;
        }

        async void Back_Tapped(object sender, EventArgs e)
        {
            await Navigation.PopToRootAsync();
        }

        void ChangeView_Tapped(object sender, EventArgs e)
        {
            SwitchViews();
        }

        void SwitchViews(bool bSkipToggle = false)
        {
            // The body is queued to the main thread, so it may run after this method returns.
            MainThread.BeginInvokeOnMainThread(() =>
            {
                if (!bSkipToggle)
                {
                    // Cycles 0, 1, 2 and back to 0: from mode 2 a tap gives 0.
                    tabViewMode += 1;
                    if (tabViewMode == 3)
                    {
                        tabViewMode = 0;
                    }
                }

                if (tabViewMode == ViewType.LargeGridView)
                {
                    ChangeView.Source = FontAwesomeProCollections.ImageSource("fas-align-justify", Color.White);

                }
                else if (tabViewMode == ViewType.SmallGridView)
                {
                    ChangeView.Source = FontAwesomeProCollections.ImageSource("fas-th-list", Color.White);
                }
                else
                {
                    ChangeView.Source = FontAwesomeProCollections.ImageSource("fas-th-large", Color.White);
                }

                if (!bSkipToggle)
                {
                    App.ParseMethods.LogEvent("RecipeGridToggleView");
                    // Saved so the next page opens in this layout; the list is rebuilt because its
                    // column count and separators are fixed when it is made.
                    CookSettings.AppSettings.AddOrUpdateValue("recipeViewMode", tabViewMode);
                    gridLayout.Children.Remove(flView);
                    makeFlowList();
                    gridLayout.Children.Add(flView, 0, 2);
                }
            });
            return;
        }

        protected override async void OnAppearing()
        {
            base.OnAppearing();
            App.InGrid = true;

            // Subscribed on every appearance and dropped in OnDisappearing, so only a visible grid
            // reacts. The PickFilter popup sends its chosen tags here; tagModel exists when the
            // page was made through Create.
            MessagingCenter.Subscribe<PickFilter, string[]>(this, "Hi", (sender, arg) =>
            {
                tagFilters = arg;
                tagModel.refreshTagModel(tagFilters);
                gridViewModel.getList(tagFilters,true);
                ForceLayout();
                addFilterPrompt.IsVisible = true;
                addFilterButton.IsVisible = true;
                setTitle();
            });
            MessagingCenter.Subscribe<RecipeGridViewModel.ItemModel, RecipeGridViewModel.ItemModel>(this, "favToggle",
                async (sender, arg) =>
                {
                    await ToggleFavourite(arg);
                });
            MessagingCenter.Subscribe<RecipeGridViewModel.ItemModel, RecipeGridViewModel.ItemModel>(this, "ShowObtetixntInfo",
                async (sender, arg) =>
                {
                    await ShowRecipeTags(arg);
                });
            MessagingCenter.Subscribe<SearchRecipe, string>(this, "search", (sender, arg) =>
            {
                searchString = arg;
                setTitle();

                //now do search

                string searchPatt = searchString;

                // Fewer than 2 characters means no search: "a" reloads the tag-filtered list, "ab"
                // runs a search.
                if (searchPatt.Length < 2)
                {
                    gridViewModel.getList(tagFilters, true);
                    searchVisible = false;
                }
                else
                {
                    gridViewModel.getSearchList(searchPatt,true);
                    searchVisible = true;
                }

                int index = 0;
                // FlowItemsSource is gridViewModel.list, so this reads the reloaded items; the
                // scroll back to the top happens only when more than one item is shown.
                var shownItems = (flView.FlowItemsSource as IList<RecipeGridViewModel.ItemModel>);

                if (shownItems.Count > 1 && shownItems.Count > index)
                {
                    flView.FlowScrollTo(shownItems[index], ScrollToPosition.Start, true);
                }
                showHideFilters();
            });

            // App.launchPremium opens the purchase page in place of the favourites refresh on this
            // appearance; newItemSelected clears it before opening a recipe.
            if (App.launchPremium)
            {
                App.launchPremium = false;
                await Navigation.PushAsync(new PurchasePremium());
            }
            else
            {
                await Task.Delay(500);
                gridViewModel.refreshFavourites();
            }

            // After a purchase, the current list or search is loaded again.
            if (App.JustPurchased)
            {
                App.JustPurchased = false;
                // do search here
                string searchPatt = searchString;

                if (searchPatt.Length < 2)
                {
                    gridViewModel.getList(tagFilters, true);
                    searchVisible = false;
                }
                else
                {
                    gridViewModel.getSearchList(searchPatt, true);
                    searchVisible = true;
                }
            }
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            App.InGrid = false;
            MessagingCenter.Unsubscribe<RecipeGridViewModel.ItemModel, RecipeGridViewModel.ItemModel>(this, "favToggle");
            MessagingCenter.Unsubscribe<RecipeGridViewModel.ItemModel, RecipeGridViewModel.ItemModel>(this,
                "ShowObtetixntInfo");
            MessagingCenter.Unsubscribe<PickFilter, string[]>(this, "Hi");
            MessagingCenter.Unsubscribe<SearchRecipe, string>(this,"search");
            // Tells subscribers of "refreshPage" that the grid has gone; the sender is this page
            // and the argument is empty.
            MessagingCenter.Send(this, "refreshPage", string.Empty);
        }

        private void setupMainDisplay()
        {
            flView.FlowItemsSource = gridViewModel.list;
            tagModel = new RecipeTagViewModel(tagFilters);
            tagView.TagItems = tagModel.getTags();
            // These handlers are added with no matching removal; only Initialize calls this
            // method, once.
            tagView.TagTapped += tagTapped;

            // One recognizer serves both the prompt and the + button, so a tap on either runs
            // TapGestureRecognizer_Tapped.
            TapGestureRecognizer filterTapGesture = new TapGestureRecognizer();
            filterTapGesture.Tapped += TapGestureRecognizer_Tapped;
            addFilterPrompt.GestureRecognizers.Add(filterTapGesture);
            addFilterButton.GestureRecognizers.Add(filterTapGesture);

            if (bSetupSearch)
            {
                gridViewModel.getSearchList(searchString, true);
                searchVisible = true;
            }
            else
            {
                gridViewModel.getList(tagFilters, true);
                searchVisible = false;
            }

            showHideFilters();
            setTitle();
        }

        public async Task ToggleFavourite(object value)
        {
            // Anonymous users are asked to log in; agreeing resets favourites, logs out, opens the
            // login page and clears all saved settings, the saved layout included.
            if (App.ParseMethods.IsUserAnon())
            {
               
                if(await DisplayAlert("Not Logged In",
                    "Sorry to use this feature you need to be logged into the app, do you want to do that now ?",
                    "Yes Please!",
                    "No Thanks"))
                {
                    App.ResetFavs();
                    await App.ParseMethods.LogoutAsync();
                    await Navigation.PushModalAsync(new LoginToAppModal());
                    CookSettings.AppSettings.Clear();
                    await Task.Delay(500);
                }
            }
            else
            {
                App.ParseMethods.LogEvent("RecipeGridMakeFavourite");
                // Callers pass a RecipeGridViewModel.ItemModel; any other object makes this cast
                // throw.
                var passedModel = (RecipeGridViewModel.ItemModel) value;
                gridViewModel.toggleFavourite(passedModel);
                selectedRecipeId = passedModel.recipeId;
            }
        }

        private async Task ShowRecipeTags(object value)
        {
            var passedModel = (RecipeGridViewModel.ItemModel) value;
            App.ParseMethods.LogEvent("RecipeGridViewRecipeTags");
            ShowTags popPage = await ShowTags.Create(passedModel.FileName, passedModel.tags);
            await PopupNavigation.Instance.PushAsync(popPage, true);
        }

        private void tagTapped(object sender, ItemTappedEventArgs e)
        {
            
            TagItem tagItemTapped = (TagItem) e.Item;

            // -1 marks the "All Recipes" chip, which has no filter to remove.
            if (tagItemTapped.TagId == -1) return;

            List<NewMasterTag> tagData = FrontPageDataSource.GetTagList(true, true);
            string tagNameRemove = string.Empty;

            // Finds the tag's filter name by id; if several tags match, the last one wins, and
            // with no match the name stays empty, so only empty filter strings are removed.
            foreach (var tag in tagData)
            {
                if (tag.id == tagItemTapped.TagId)
                {
                    tagNameRemove = tag.Tags;
                }
            }

            // Drops every copy of that name: filters ["Vegan","Quick"] and a tap on Quick's chip
            // leave ["Vegan"].
            List <string> updateFilter = new List<string>();
            foreach (var str in tagFilters)
            {
                if (!str.Equals(tagNameRemove))
                {
                    updateFilter.Add(str);
                }
            }

            tagFilters = updateFilter.ToArray();
            gridViewModel.getList(tagFilters, true);
            // A new chip collection replaces the old one here, whereas the "Hi" handler refreshes
            // the existing one.
            tagModel = new RecipeTagViewModel(tagFilters);
            tagView.TagItems = tagModel.getTags();
            setTitle();
        }

        private async void TapGestureRecognizer_Tapped(object sender, EventArgs e)
        {
            // The same tap clears a search when results are shown, and otherwise opens the filter
            // popup.
            if (searchVisible)
            {
                searchString = string.Empty;
                searchVisible = false;
                setTitle();
                gridViewModel.getList(tagFilters, true);
                int index = 0;
                var shownItems = (flView.FlowItemsSource as IList<RecipeGridViewModel.ItemModel>);

                if (shownItems.Count > 1 && shownItems.Count > index)
                {
                    flView.FlowScrollTo(shownItems[index], ScrollToPosition.Start, true);
                }

                showHideFilters();

            }
            else
            {
                App.ParseMethods.LogEvent("RecipeGridPickFilters");
                // The popup's choice comes back through the "Hi" message handled in OnAppearing.
                PickFilter popPage = await PickFilter.Create(tagFilters);
                await PopupNavigation.Instance.PushAsync(popPage, true);
            }
        }

        private void setTitle()
        {
            // A search string of 2 or more characters takes priority. Otherwise no filters, or a
            // single empty filter as in [""], count as All Recipes, and anything else as Filtered
            // Recipes.
            if (searchString.Length > 1)
            {
                Title = "Search : " + searchString;
            }
            else if (tagFilters.Length == 0)
            {
                Title = "All Recipes";
            }
            else
            {
                if (tagFilters.Length == 1 && tagFilters[0].Length == 0)
                {
                    Title = "All Recipes";
                }
                else
                {
                    Title = "Filtered Recipes";
                }
            }
        }

        private async void Search_Tapped(object sender, EventArgs e)
        {
            // Opens pre-filled with the current search; the new string comes back through the
            // "search" message.
            SearchRecipe popPage = new SearchRecipe()
            {
                searchString = searchString
            };
            await PopupNavigation.Instance.PushAsync(popPage, true);
        }

        private void showHideFilters()
        {
            FontImageSource buttonSrc = new FontImageSource
            {
                FontFamily = App.fontawesomeSolid,
                Color = Color.Black
            };

            // Search mode hides the tag chips and turns the prompt and button into a clear-search
            // control.
            if(searchVisible)
            {
                tagView.IsVisible = false;
                addFilterPrompt.Text = "Clear Search";
                buttonSrc.Glyph = FontAwesomeProCollections.GetIcon("fas-eraser");
            }
            else
            {
                tagView.IsVisible = true;
                addFilterPrompt.Text = "Tap + to add filter";
                buttonSrc.Glyph = FontAwesomeProCollections.GetIcon("fas-plus-circle");
            }

            addFilterButton.Source = buttonSrc;
        }
    }

    

   
}
