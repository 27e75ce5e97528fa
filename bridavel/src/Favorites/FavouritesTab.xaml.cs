/*
 * Shows the user's favourite recipes in a flow list whose layout cycles through three modes, with
 * the current mode saved under the "favsViewMode" setting. The constructor restores that mode,
 * creates the view model and subscribes to messages that reload the list, toggle a favourite or
 * open a tags popup. The list is first built by setupMainDisplay on the first appearance while the
 * user is logged in, and each later mode switch removes and rebuilds it inside mainStack. A tap
 * opens the recipe, or for a locked item offers the premium purchase page, and a flag stops
 * overlapping launches.
 */
using DLToolkit.Forms.Controls;
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using bridavel.Recipes;
using Xamarin.Forms;
using Xamarin.Essentials;
using Xamarin.Forms.Xaml;

namespace bridavel.Favorites
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class FavouritesTab : ContentPage
    {
        /// <summary>
        /// Static, so every instance shares it. Mode 0 is a single column with separators, 1 is a
        /// single column without separators, and 2 is a grid of 2 columns, or 4 on a tablet.
        /// </summary>
        public static int TabViewMode = 0;

        AdMobBannerView _advertView = null;
        /// <summary>
        /// Makes setupMainDisplay run once, so the list is not added to mainStack a second time on
        /// later appearances.
        /// </summary>
        bool _bFirstTime;
        /// <summary>
        /// Set while a tap is being handled, so further taps are ignored until navigation returns.
        /// </summary>
        bool _bLaunchingRecipe;
        DLToolkit.Forms.Controls.FlowListView _flViewFavs;
        private readonly RecipeGridViewModel gridViewModel;

        public FavouritesTab()
        {
            InitializeComponent();
            MakeAdvert();

            _bLaunchingRecipe = false;

            // Falls back to mode 2, the grid, when no value has been saved.
            TabViewMode = bridavel.Extras.CookSettings.AppSettings.GetValueOrDefault("favsViewMode", 2);

            // view model
            gridViewModel = new RecipeGridViewModel();

            // flags
            _bFirstTime = true;
            // Passing true only sets the icon to match the restored mode. It does not advance,
            // save or rebuild the list, which does not exist yet.
            SwitchViews(true);

            DeleteFavs.Source = FontAwesomeProCollections.ImageSource("far-trash-alt", Color.White);

            // Both subscriptions share the "refreshPage" message, one for RecipeGrid senders with
            // a string argument that is ignored and one for FavouritesTab senders. Each reloads
            // the favourites.
            MessagingCenter.Subscribe<RecipeGrid, string>(this, "refreshPage", (sender, arg) => {
                gridViewModel.getFavouriteList(true);
            });
            MessagingCenter.Subscribe<FavouritesTab>(this, "refreshPage", (sender) => {
                gridViewModel.getFavouriteList(true);
            });


            // Item models send themselves as the argument, and the handlers pass that item on to
            // the async methods below.
            MessagingCenter.Subscribe<RecipeGridViewModel.ItemModel, RecipeGridViewModel.ItemModel>(this, "favToggle", async (sender, arg) => {
                await ToggleFavourite(arg);
            });
            MessagingCenter.Subscribe<RecipeGridViewModel.ItemModel, RecipeGridViewModel.ItemModel>(this, "ShowObtetixntInfo", async (sender, arg) => {
                await ShowRecipeTags(arg);
            });


        }

        public int SquareRootWithParameterResult { get; private set; }

        /// <summary>
        /// When adverts are off, _advertView stays null. OnAppearing reads null as "no banner
        /// present".
        /// </summary>
        private void MakeAdvert()
        {
            if (App.ParseMethods.showAdverts())
            {
                _advertView = new AdMobBannerView
                {
                    HeightRequest = 70,
                    Padding = new Thickness(10)
                };

                advertStack.Children.Add(_advertView);
            }
            else
            {
                _advertView = null;
            }
        }

        private void SwitchViews(bool bSkipToggle = false)
        {
            // Marshalled to the main thread because it changes the icon and the children of
            // mainStack.
            MainThread.BeginInvokeOnMainThread(() => {
                if (!bSkipToggle)
                {
                    // Cycles the mode: 0 goes to 1, 1 goes to 2, and 2 goes to 3, which wraps back
                    // to 0.
                    TabViewMode++;

                    if (TabViewMode == 3)
                        TabViewMode = 0;
                }

                if (TabViewMode == 0)
                    ChangeView.Source = FontAwesomeProCollections.ImageSource("fas-align-justify", Color.White);
                else if (TabViewMode == 1)
                    ChangeView.Source = FontAwesomeProCollections.ImageSource("fas-th-list", Color.White);
                else
                    ChangeView.Source = FontAwesomeProCollections.ImageSource("fas-th-large", Color.White);

                // Only a real toggle logs the event, saves the mode and rebuilds the list. The
                // rebuild is needed because the column count and separators are set only when the
                // list is constructed.
                if (!bSkipToggle)
                {
                    App.ParseMethods.LogEvent("FavouritesSwitchView");

                    bridavel.Extras.CookSettings.AppSettings.AddOrUpdateValue("favsViewMode", TabViewMode);

                    mainStack.Children.Remove(_flViewFavs);
                    MakeFlowList();
                    mainStack.Children.Add(_flViewFavs);
                }
            });
        }
        /// <summary>
        /// Builds a new FlowListView for the current mode. In mode 2 a phone gets 2 columns and a
        /// tablet 4; the other modes get 1. It is bound to gridViewModel.list, so reloads in the
        /// view model show without rebuilding.
        /// </summary>
        private void MakeFlowList()
        {
            _flViewFavs = new FlowListView();

            if (TabViewMode == 2)
            {
                if (Device.Idiom == TargetIdiom.Tablet)
                    _flViewFavs.FlowColumnCount = 4;
                else
                    _flViewFavs.FlowColumnCount = 2;
            }
            else
            {
                _flViewFavs.FlowColumnCount = 1;
            }
            _flViewFavs.HasUnevenRows = true;
            _flViewFavs.FlowColumnTemplate = new FavouritesPageSelector();
            _flViewFavs.FlowItemsSource = gridViewModel.list;
            _flViewFavs.BackgroundColor = Color.Transparent;

            if (TabViewMode == 0)
            {
                _flViewFavs.SeparatorVisibility = SeparatorVisibility.Default;
                _flViewFavs.SeparatorColor = Color.Black;
            }
            else if (TabViewMode == 1)
            {
                _flViewFavs.SeparatorVisibility = SeparatorVisibility.None;
                _flViewFavs.SeparatorColor = Color.Black;
            }
            else
            {
                _flViewFavs.SeparatorVisibility = SeparatorVisibility.Default;
                _flViewFavs.SeparatorColor = Color.Black;
            }

            
            // Each new list gets its own tap handler, which routes to ItemSelected.
            _flViewFavs.FlowItemTapped += async (sender, e) => { await ItemSelected(sender, e); };
            

        }

        /// <summary>
        /// Does nothing while App.InGrid is set. A placeholder item with recipeId -1 gets an
        /// information prompt instead. Otherwise the item is toggled and the list is reloaded, so a
        /// removed favourite disappears.
        /// </summary>
        public async Task ToggleFavourite(Object value)
        {
            if (App.InGrid)
                return;

            var vm = (RecipeGridViewModel.ItemModel)value;

            if (vm.recipeId == -1)
            {
                await DisplayAlert(AppResources.Create_Fav_Prompt, AppResources.Create_Fav_Info_Message, AppResources.OK);
                return;
            }
            App.ParseMethods.LogEvent("FavoritesRemoveItem");
            gridViewModel.toggleFavourite(vm);
            gridViewModel.getFavouriteList(true);
        }
        /// <summary>
        /// Uses the same guards as ToggleFavourite. It calls App.getRecipe before building the
        /// popup from the item's file name and tags, then pushes the popup with animation.
        /// </summary>
        private async Task ShowRecipeTags(Object value)
        {
            if (App.InGrid)
                return;

            var vm = (RecipeGridViewModel.ItemModel)value;

            if (vm.recipeId == -1)
            {
                await DisplayAlert(AppResources.Create_Fav_Prompt, AppResources.Create_Fav_Make_Msg, AppResources.OK);
                return;
            }
            App.getRecipe(vm.recipeId);

            

            var popup = await ShowTags.Create(vm.FileName, vm.tags);
            await Rg.Plugins.Popup.Services.PopupNavigation.Instance.PushAsync(popup, true);
        }

        /// <summary>
        /// Reads FlowLastTappedItem rather than the event arguments. The launch flag is cleared on
        /// every normal exit: for a placeholder, after the locked prompt, or after the recipe page
        /// is pushed.
        /// </summary>
        private async System.Threading.Tasks.Task ItemSelected(object sender, ItemTappedEventArgs e)
        {
            if (_bLaunchingRecipe)
                return;
            _bLaunchingRecipe = true;

            var element = (RecipeGridViewModel.ItemModel)(_flViewFavs.FlowLastTappedItem);

            if (element.recipeId == -1)
            {
                _bLaunchingRecipe = false;
                return;
            }

            if (element.bLocked)
            {
                App.ParseMethods.LogEvent("FavouritesItemNowLocked");
                // If the user accepts the prompt for a locked recipe, the purchase page is pushed.
                // If they decline, nothing happens.
                if (await DisplayAlert(AppResources.Recipe_Locked, AppResources.Recipe_Locked_Subs, AppResources.Yes_Please, AppResources.No_Thanks))
                {
                    await Navigation.PushAsync(new bridavel.Premium.PurchasePremium());
                }
            }
            else
            {
                // Cleared before the recipe opens, so OnAppearing does not push the purchase page
                // when the user returns.
                App.launchPremium = false;
                await Navigation.PushModalAsync(new bridavel.Recipes.NewViewRecipe(element.recipeId));
            }
            _bLaunchingRecipe = false;
        }

        /// <summary>
        /// Loads the favourites, builds the list for the restored mode and adds it to the page.
        /// </summary>
        private void setupMainDisplay()
        {
            gridViewModel.getFavouriteList(true);
            MakeFlowList();
            mainStack.Children.Add(_flViewFavs);
            _flViewFavs.FlowItemsSource = gridViewModel.list;
        }

        protected override async void OnAppearing()
        {
            base.OnAppearing();

            // Runs every time the page appears. If the user is not logged in, it shows the login
            // modal unless App.bShowingLogin says one is already showing.
            if (App.ParseMethods.IsUserLoggedIn())
            {
                if (_bFirstTime)
                {
                    setupMainDisplay();
                    _bFirstTime = false;
                }
                // Brings the banner in line with the current advert setting. A banner is added
                // when adverts are now shown and none exists, or removed when adverts are now
                // hidden and one exists. The list is reloaded in either case.
                if (App.ParseMethods.showAdverts())
                {
                    if(_advertView == null)
                    {
                        MakeAdvert();
                        gridViewModel.getFavouriteList(true);
                    }
                    
                }
                else
                {
                    if (_advertView != null)
                    {
                        advertStack.Children.Remove(_advertView);
                        _advertView = null;
                        gridViewModel.getFavouriteList(true);
                    }
                }
                // App.launchPremium is a one-shot request: it is cleared before the purchase page
                // is pushed, so the page opens once.
                if(App.launchPremium)
                {
                    App.launchPremium = false;
                    await Navigation.PushAsync(new bridavel.Premium.PurchasePremium());
                }
            }
            else
            {
                if (!App.bShowingLogin)
                {
                    await Navigation.PushModalAsync(new LoginToAppModal());
                }
            }

        }
        protected override void OnDisappearing()
        {
            base.OnDisappearing();
        }

        private void ChangeView_Tapped(object sender, EventArgs e)
        {
            SwitchViews();
        }

        /// <summary>
        /// Asks for confirmation. On OK it clears favourites through both App.ResetFavs and
        /// ParseMethods.clearAllFavourites, reloads the list and shows a short alert. On Cancel it
        /// only shows a "cancelled" alert.
        /// </summary>
        private async void DeleteFavs_Tapped(object sender, EventArgs e)
        {
            if (await DisplayAlert(AppResources.Clear_Fav_Prompt, AppResources.Clear_Fav_Message, AppResources.OK, AppResources.Cancel))
            {
                App.ParseMethods.LogEvent("ResetFavourites");
                App.ResetFavs();
                App.ParseMethods.clearAllFavourites();
                gridViewModel.getFavouriteList(true);

                Xamarin.Forms.DependencyService.Get<bridavel.IMessage>().ShortAlert(AppResources.Favs_Cleared);
            }
            else
            {
                Xamarin.Forms.DependencyService.Get<bridavel.IMessage>().ShortAlert(AppResources.Cancelled);
            }
        }
    }
}
