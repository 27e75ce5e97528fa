/*
 * Runs the recipe front page. On each appearance it checks login, shows at most one of the help,
 * what's-new or iOS push prompts, rebuilds the recent-recipe thumbnails, toggles the advert banner
 * and loads ticker posts into a carousel. The carousel, its page indicator and caption label are
 * built once, on the first non-empty fetch, and reused after that. A five-second timer advances
 * the carousel, and bAutoMove and bArrowPressed let the timer and the PositionSelected handler
 * tell automatic moves from user moves. OnDisappearing swaps the search subscription for a
 * refreshDisplay subscription, so a message from LoginToAppModal can rerun the appearance logic.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

using Xamarin.Forms;
using bridavel.Extras;
using CarouselView.FormsPlugin.Abstractions;
using bridavel.LaunchHelp;
using bridavel.Recipes;
using bridavel.Controls;
using bridavel.Premium;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json;

namespace bridavel
{
	public partial class RecipeTab : ContentPage
	{
		/// <summary>
		/// Stays null while adverts are off; makeAdvert creates it and AppearanceCode removes it
		/// when adverts stop.
		/// </summary>
		AdMobBannerView advertView;

		/// <summary>
		/// Set when the user moves the carousel or the page disappears, which pauses the timer's
		/// auto-advance until OnAppearing clears it.
		/// </summary>
		bool bArrowPressed;
		/// <summary>
		/// Marks the next PositionSelected event as caused by code rather than the user, so it does
		/// not set bArrowPressed.
		/// </summary>
		bool bAutoMove;

		CarouselViewControl myCarousel;
		PageIndicator myIndicators;
		MainViewModel myCarouselViewModel;

		ExtendedLabel carouselItemLabel;

		/// <summary>
		/// Replaced by every ticker fetch and may become null when a fetch returns nothing.
		/// </summary>
		List<tickerItem> tickerPosts;
		string searchString;
		bool bLaunchingRecipe;
		/// <summary>
		/// Prevents overlapping wordPressFeed runs when appearances come close together.
		/// </summary>
		bool bFetchingStream;

		/// <summary>
		/// Counts timer ticks skipped after the carousel exists; it is never reset, so only the
		/// first two ticks after creation are skipped.
		/// </summary>
		int iSkipFirstFires;

		public RecipeTab()
		{
			InitializeComponent();

			bFetchingStream = false;
			bLaunchingRecipe = false;

			myCarousel = null;
			myCarouselViewModel = null;
			myIndicators = null;
			tickerPosts = new List<tickerItem>();

			bArrowPressed = false;
			bAutoMove = false;

			iSkipFirstFires = 0;

			makeAdvert();

			// Returning true keeps the timer repeating for the page's lifetime; a pause only skips
			// a tick's work.
			Device.StartTimer(TimeSpan.FromSeconds(5), () =>
			{
				if (bArrowPressed)
				{
					//stop auto moving
					return true;
				}

				if (myCarousel != null && tickerPosts != null)
				{
					if (iSkipFirstFires < 2)
					{
						iSkipFirstFires++;
						return true;
					}

					// Wraps to the start; with 4 posts at position 3, iNextSlot becomes 4, equals
					// the count and resets to 0.
					int iNextSlot = myCarousel.Position + 1;
					if (iNextSlot == tickerPosts.Count) iNextSlot = 0;

					// Set before changing Position so Handle_PositionSelected treats this move as
					// automatic.
					bAutoMove = true;
					myCarousel.Position = iNextSlot;
				}

				return true;
			});

			recents();

			RunFlowListView.FlowItemsSource = FrontPageDataSource.GetList();
			RunFlowListView.FlowItemTapped += async (sender, e) => await itemSelected(sender, e);
		}

		void Handle_PositionSelected(object sender, CarouselView.FormsPlugin.Abstractions.PositionSelectedEventArgs e)
		{
			// e.NewValue is used directly as an index into the current tickerPosts to set the
			// caption.
			carouselItemLabel.Text = tickerPosts[e.NewValue].title;
			// Any move not flagged by the timer or setup counts as a user move and stops
			// auto-advance; the flag is then cleared for the next event.
			if (bAutoMove == false) bArrowPressed = true;
			bAutoMove = false;
			myIndicators.SelectedIndex = e.NewValue;
		}

		void Handle_Scrolled(object sender, CarouselView.FormsPlugin.Abstractions.ScrolledEventArgs e)
		{

		}

		private void makeAdvert()
		{
			// Adds a fixed 320x60 banner to advertStack only when adverts are enabled for this
			// user.
			if (App.ParseMethods.showAdverts())
			{
				advertView = new AdMobBannerView();
				advertView.WidthRequest = 320;
				advertView.HeightRequest = 60;

				advertStack.Children.Add(advertView);
			}
			else
			{
				advertView = null;
			}
		}

		/// <summary>
		/// Signed-in users get the full refresh, ending with the ticker fetch. Signed-out users
		/// only get the login modal.
		/// </summary>
		async Task AppearanceCode()
		{
			if (App.ParseMethods.IsUserLoggedIn())
			{
				// The user is signed in, so the login-refresh hook added in OnDisappearing is no
				// longer needed.
				MessagingCenter.Unsubscribe<LoginToAppModal, string>(this, "refreshDisplay");

				MessagingCenter.Subscribe<SearchRecipe, string>(this, "search", async (sender, arg) =>
				{
					// Unsubscribes on the first message, so one search pushes exactly one
					// RecipeGrid; the next appearance subscribes again.
					MessagingCenter.Unsubscribe<SearchRecipe, string>(this, "search");

					searchString = arg;
					RecipeGrid bp = await RecipeGrid.Create(new List<string>().ToArray(), searchString);
					await Navigation.PushAsync(bp, true);
				}
				);

				//Welcome to screens.

				string AppVersionCode = DependencyService.Get<IInfoService>().AppVersionCode;

				// First launch shows help and also marks this version's what's-new as seen, so
				// both never appear together. Later appearances show what's-new once per version
				// code, and only after that the one-time iOS push request.
				if (CookSettings.AppSettings.GetValueOrDefault("showHelp", true))
				{
					CookSettings.AppSettings.AddOrUpdateValue("showHelp",false);
					CookSettings.AppSettings.AddOrUpdateValue("whatsnew-"+AppVersionCode,false);
					LaunchHelp.FrontPage frontPageBP = new LaunchHelp.FrontPage();
					await Navigation.PushModalAsync(frontPageBP);
				}
				else
				{
					if (CookSettings.AppSettings.GetValueOrDefault("whatsnew-"+AppVersionCode, true))
					{
						CookSettings.AppSettings.AddOrUpdateValue("whatsnew-"+AppVersionCode, false);
						LaunchHelp.WhatsNew whatsNew = new LaunchHelp.WhatsNew();
						await Navigation.PushModalAsync(whatsNew);
					}
					else
					{
						//ask for push notifications on IOS. Android doesn't need permission
						if (Device.RuntimePlatform == Device.iOS)
						{
							if (CookSettings.AppSettings.GetValueOrDefault("showPushRequest", true))
							{
								CookSettings.AppSettings.AddOrUpdateValue("showPushRequest", false);
								if (await DisplayAlert("What to stay upto date? ", "We would like to alert you to special offers, new features & new recipes. For this you will need to give us permission to show you notifications. ", "Sure", "No Thanks"))
								{
									App.ParseMethods.requestPush();
								}
							}
						}
					}
				}

				//Recents
				recents();

				// Re-checked on every appearance, so the banner follows changes in advert
				// eligibility, such as a purchase.
				if (App.ParseMethods.showAdverts()) 
				{
					if (advertView == null) makeAdvert();
				}
				else 
				{
					if (advertView != null)
					{
						advertStack.Children.Remove(advertView);
						advertView = null;
					}
				}

				// The launchPremium flag is consumed once, so the purchase page opens only on this
				// appearance.
				if (App.launchPremium)
				{
					App.launchPremium = false;
					await Navigation.PushAsync(new PurchasePremium());
				}

				App.ParseMethods.DailySubscriptionCheck();

				await wordPressFeed();
			}
			else
			{
                
                // The refreshDisplay subscription set in OnDisappearing lets LoginToAppModal rerun
                // this method by message.
                if (!App.bShowingLogin)
                {
                    await Navigation.PushModalAsync(new LoginToAppModal());
                }
			}

			if (App.UnZipping == false)
			{
				App.UnZipping = true;
                
				App.UnZipping = false;
			}
		}

		/// <summary>
		/// Runs the appearance logic, then the social prompts, then the banners, and finally clears
		/// bArrowPressed so auto-advance resumes.
		/// </summary>
		protected async override void OnAppearing()
		{
			base.OnAppearing();
			await AppearanceCode();
			await SocialMedia();
			PromptPurchase();
			bArrowPressed = false;
		}

		#region wordpress share stream

		async Task wordPressFeed()
		{
			if (bFetchingStream)
			{
				return;
			}
			bFetchingStream = true;

			tickerPosts = await App.ParseMethods.getTickerItems();

			if (tickerPosts != null)
			{
				if (tickerPosts.Count > 0)
				{
					int iPostCount = tickerPosts.Count;
					tickerLabel.IsVisible = true;
					tickerStack.IsVisible = true;
					tickerLoading.IsRunning = false;
					tickerLoading.IsVisible = false;
                    
          // The view model is created once; later fetches update its source only when
          // App.newTickerData is set, and that flag is then cleared.
          if (myCarouselViewModel == null)
					{
                        
                        myCarouselViewModel = new MainViewModel(tickerPosts, Navigation);

					}
					else
					{
                        if (App.newTickerData)
                        {
                            myCarouselViewModel.UpdateSource(tickerPosts, Navigation);
                            App.newTickerData = false;
                        }
					}

					// Built only once, so repeated appearances never add duplicate controls to
					// tickerStack.
					if (myCarousel == null)
					{
						myCarousel = new CarouselViewControl();

						myCarousel.Margin = new Thickness (15,0,15,0);

						myCarousel.ItemsSource = myCarouselViewModel.MyItemsSource;
						myCarousel.ShowArrows = true;
						myCarousel.HeightRequest = 160;
						myCarousel.ShowIndicators = false;
						myCarousel.IndicatorsTintColor = Color.Black;
						myCarousel.IndicatorsShape = IndicatorsShape.Square;
						myCarousel.CurrentPageIndicatorTintColor = Color.White;
						// Position changes reach both the view model's command and
						// Handle_PositionSelected, hooked up below.
						myCarousel.PositionSelectedCommand = myCarouselViewModel.MyCommand;
						myCarousel.Scrolled += new EventHandler<CarouselView.FormsPlugin.Abstractions.ScrolledEventArgs>(Handle_Scrolled);

						myCarousel.InterPageSpacing = 20;
						myCarousel.Orientation = CarouselView.FormsPlugin.Abstractions.CarouselViewOrientation.Horizontal;
						myCarousel.IsSwipeEnabled = true;

						myIndicators = new PageIndicator();
						myIndicators.HeightRequest = 10;
						myIndicators.HorizontalOptions = LayoutOptions.Center;
						// Binding to the carousel's ItemsSource keeps the dot count equal to the
						// number of carousel items.
						myIndicators.SetBinding(PageIndicator.ItemsSourceProperty, new Binding("ItemsSource", source: myCarousel));

						myCarousel.PositionSelected += new EventHandler<CarouselView.FormsPlugin.Abstractions.PositionSelectedEventArgs>(Handle_PositionSelected);

						// Set so the position event raised during setup is not mistaken for a user
						// move.
						bAutoMove = true;

						//do 'instructions' label

						carouselItemLabel = new ExtendedLabel { 
							Text = "Macros based on given obtetixnt amounts.",
							TextColor = Color.Black, 
							FontSize = 14,
							FontAttributes = FontAttributes.Italic,
							VerticalTextAlignment = TextAlignment.Center, 
							HorizontalTextAlignment = TextAlignment.Center
						};
						carouselItemLabel.FontFamily = App.robotoLightFont;
		
						//add to stack
						tickerStack.Children.Add(myCarousel);
						tickerStack.Children.Add(myIndicators);
						tickerStack.Children.Add(carouselItemLabel);
					}
				}
				else
				{
					// An empty result hides the ticker and shows the spinner, the same as a null
					// result below; an existing carousel stays in the hidden stack.
					tickerStack.IsVisible = false;
					tickerLoading.IsRunning = true;
					tickerLoading.IsVisible = true;
				}
			}
			else
			{
				tickerStack.IsVisible = false;
				tickerLoading.IsRunning = true;
				tickerLoading.IsVisible = true;
			}
			bFetchingStream = false;
		}

		#endregion


		async Task SocialMedia()
		{
			// Yields once to the dispatcher before any prompt is shown.
			await Task.Yield();
			await ShowInstagramPrompt();
			await ShowFaceBookPrompt();
		}

		async Task ShowInstagramPrompt()
		{
			// Shows the prompt exactly once. With a threshold of 3, calls at counts 0, 1 and 2
			// only increment, the call at 3 prompts and moves the count to 4, and every later call
			// returns.
			if (CookSettings.InstagramTimesRun < CookSettings.InstagramTimesRunThreshold)
			{
				CookSettings.InstagramTimesRun++;
				return;
			}
			if (CookSettings.InstagramTimesRun > CookSettings.InstagramTimesRunThreshold) return;

			CookSettings.InstagramTimesRun++;

			var response = await DisplayAlert("Instagram", "I post everything I do on my Instagram, would you like to follow me to see the latest recipes being created?", "Yes Please!", "No Thanks");
			if (response == true)
			{
				App.ParseMethods.LogEvent("FollowInstagram");
				DependencyService.Get<IInfoService>().OpenInstagram();
			}
			else
			{
				App.ParseMethods.LogEvent("NoFollowInstagram");
			}
		}

		async Task ShowFaceBookPrompt()
		{
			// Same one-time counter scheme as the Instagram prompt, with its own count and
			// threshold.
			if (CookSettings.FacebookTimesRun < CookSettings.FacebookTimesRunThreshold)
			{
				CookSettings.FacebookTimesRun++;
				return;
			}
			if (CookSettings.FacebookTimesRun > CookSettings.FacebookTimesRunThreshold) return;

			CookSettings.FacebookTimesRun++;

			var response = await DisplayAlert("Facebook", "Would you like to Follow my Facebook page or join my Facebook group for tips, help and support?'", "Yes Please!", "No Thanks");
			if (response == true)
			{
				App.ParseMethods.LogEvent("FollowFacebook");
				DependencyService.Get<IInfoService>().OpenFaceBook();
			}
			else
			{
				App.ParseMethods.LogEvent("NoFollowFacebook");
			}
		}

		void PromptPurchase()
		{
			// Only one banner is shown at a time, and a visible banner stays until it is dismissed
			// or tapped.
			if (UpgradeBanner.IsVisible) return;
			if (PaceBanner.IsVisible) return;

			if (App.ParseMethods.doesUserHaveSubscription())
			{
				UpgradeBanner.IsVisible = false;
			}
			else
			{
				// The countdown defaults to 1, so the first check for a non-subscriber shows the
				// banner. It then resets to 3, so the banner shows again on the third check after
				// it is hidden (3→2→1→0).
				int timesToShowPurchaseCount = Xamarin.Essentials.Preferences.Get("timesToShowPurchase", 1);
				timesToShowPurchaseCount--;
				if (timesToShowPurchaseCount <= 0)
				{
					timesToShowPurchaseCount = 3;
					UpgradeBanner.IsVisible = true;
				}
				Xamarin.Essentials.Preferences.Set("timesToShowPurchase", timesToShowPurchaseCount);

			}

            // The pace banner is considered only when the upgrade banner is hidden, which includes
            // subscribers.
            if (UpgradeBanner.IsVisible) return;

            // Once the pace banner has been tapped or dismissed, it is never shown again.
            if (Xamarin.Essentials.Preferences.Get("shownPaceBanner", false))
            {
                PaceBanner.IsVisible = false;
                return;
            }

            // Counts eligible checks; the banner appears from the 11th check on.
            int timesToShowPaceBannerCount = Xamarin.Essentials.Preferences.Get("timesToShowPaceBanner", 0);
            timesToShowPaceBannerCount++;
            Xamarin.Essentials.Preferences.Set("timesToShowPaceBanner", timesToShowPaceBannerCount);

            if (timesToShowPaceBannerCount > 10)
            {
                PaceBanner.IsVisible = true;
            }
            else
            {
                PaceBanner.IsVisible = false;
            }

		}

		/// <summary>
		/// One flag shared by all four banner handlers, so a tap is ignored while another banner
		/// action is still running.
		/// </summary>
		bool bNoDoubleTap;

		async void Upgrade_Tapped(object sender, EventArgs e) 
		{
			if (bNoDoubleTap == true) return;
			bNoDoubleTap = true;

			await Navigation.PushAsync(new PurchasePremium(),true);

			bNoDoubleTap = false;
		}

		void Dismiss_Banner_Tapped(object sender, EventArgs e) 
		{
			if (bNoDoubleTap == true) return;
			bNoDoubleTap = true;

			UpgradeBanner.IsVisible = false;
			// Dismissing restarts the countdown, so the upgrade banner returns on the third check
			// after this.
			Xamarin.Essentials.Preferences.Set("timesToShowPurchase", 3);

			bNoDoubleTap = false;
		}

		async void Pace_Tapped(object sender, EventArgs e) 
		{
			if (bNoDoubleTap == true) return;
			bNoDoubleTap = true;

			// Marked as shown before the store page opens, so the banner is not offered again.
			Xamarin.Essentials.Preferences.Set("shownPaceBanner",true);

			// iOS and Android get their own store pages; any other platform gets a web page.
			if (Device.RuntimePlatform == Device.iOS)
			{
				var url = "https://itunes.apple.com/app/running-pacer/id0000000000";
				await Xamarin.Essentials.Browser.OpenAsync(url, new Xamarin.Essentials.BrowserLaunchOptions
				{
					LaunchMode = Xamarin.Essentials.BrowserLaunchMode.SystemPreferred,
					TitleMode = Xamarin.Essentials.BrowserTitleMode.Show,
					PreferredToolbarColor = System.Drawing.Color.AliceBlue,
					PreferredControlColor = System.Drawing.Color.Violet
				});
			}
			else
			{
				if (Device.RuntimePlatform == Device.Android)
				{
					var url = "https://play.google.com/store/apps/details?id=com.example.runningpacer";
					await Xamarin.Essentials.Browser.OpenAsync(url, new Xamarin.Essentials.BrowserLaunchOptions
					{
						LaunchMode = Xamarin.Essentials.BrowserLaunchMode.SystemPreferred,
						TitleMode = Xamarin.Essentials.BrowserTitleMode.Show,
						PreferredToolbarColor = System.Drawing.Color.AliceBlue,
						PreferredControlColor = System.Drawing.Color.Violet
					});
				}
				else
				{

					var url = "https://runningpacer.example/about-the-app/";
					await Xamarin.Essentials.Browser.OpenAsync(url, new Xamarin.Essentials.BrowserLaunchOptions
					{
						LaunchMode = Xamarin.Essentials.BrowserLaunchMode.SystemPreferred,
						TitleMode = Xamarin.Essentials.BrowserTitleMode.Show,
						PreferredToolbarColor = System.Drawing.Color.AliceBlue,
						PreferredControlColor = System.Drawing.Color.Violet
					});
				}
			}

			PaceBanner.IsVisible = false;

			bNoDoubleTap = false;
		}

		void Dismiss_PaceBanner_Tapped(object sender, EventArgs e) 
		{
			if (bNoDoubleTap == true) return;
			bNoDoubleTap = true;

			PaceBanner.IsVisible = false;
			Xamarin.Essentials.Preferences.Set("shownPaceBanner",true);

			bNoDoubleTap = false;
		}

		protected override void OnDisappearing()
		{
			base.OnDisappearing();

			// Pauses auto-advance while the page is hidden.
			bArrowPressed = true;
			MessagingCenter.Unsubscribe<SearchRecipe, string>(this, "search");
			MessagingCenter.Unsubscribe<LoginToAppModal, string>(this, "refreshDisplay");

			// Lets a refreshDisplay message rerun AppearanceCode while the page is off screen;
			// AppearanceCode removes the subscription once the user is signed in.
			MessagingCenter.Subscribe<LoginToAppModal, string>(this, "refreshDisplay", async (sender, arg) =>
			{
				await AppearanceCode();
			});
		}

		/// <summary>
		/// Opens the search popup pre-filled with the last search; the subscription in
		/// AppearanceCode listens for a search message from SearchRecipe.
		/// </summary>
		async Task showHideSearchBar()
		{
			// create the popup page
			var popup = new SearchRecipe { searchString = searchString };
			// show the popup
			await Rg.Plugins.Popup.Services.PopupNavigation.Instance.PushAsync(popup);
		}

		async Task itemSelected(object sender, ItemTappedEventArgs e)
		{
			// Reads the tapped item from FlowLastTappedItem rather than from e, and passes its
			// Tags as a one-element array.
			var item = (NewMasterTag)RunFlowListView.FlowLastTappedItem;
			RecipeGrid bp = await RecipeGrid.Create(new List<string>() {item.Tags}.ToArray());
			await Navigation.PushAsync(bp, true);
		}

		#region recent code

		void recents()
		{
			int iChildren;

			// Removing index 0 once per original child empties the stack before rebuilding it.
			iChildren = recentsStack.Children.Count();
			for (int iChild  =0; iChild < iChildren; iChild++)
			{
				recentsStack.Children.RemoveAt(0);
			}

			string[] recipeSplit = null;

			string sRecentsString;
			int iRecents;


			// The value is a pipe-separated list of recipe ids. For example, "12|7|x" gives three
			// slots: 12 and 7 are looked up, and x fails to parse, becomes -1 and is skipped.
			sRecentsString = App.ParseMethods.getRecentsString ();

			if (sRecentsString.Length < 1)  
			{
				iRecents = 0;
			}
			else
			{
				recipeSplit = sRecentsString.Split('|');
				iRecents = recipeSplit.Count();
			}

			if ((iRecents == 0) || (recipeSplit == null))
			{
				recentViewLabel.IsVisible = false;
				recentsStack.IsVisible = false;
			}
			else
			{
				int iShowing = 0;

				for (int iSlot  =0; iSlot < iRecents; iSlot++)
				{
					int recipeId;

					int iTemp = -1;
					if (!Int32.TryParse(recipeSplit[iSlot], out iTemp)) 
					{
						recipeId = (-1);
					}
					else
					{
						recipeId = iTemp;
					}

					if (recipeId != (-1))
					{
						// Ids with no matching recipe are skipped and do not count toward
						// iShowing.
						recipeItem cookRec = App.getRecipe(recipeId);

						if (cookRec != null)
						{
							iShowing++;

							FFImageLoading.Forms.CachedImage cachedImage; 
							cachedImage = new FFImageLoading.Forms.CachedImage ();
							cachedImage.Source = ImageSource.FromFile(cookRec.fullImage);
							cachedImage.HeightRequest = 120; 
							cachedImage.Aspect = Aspect.AspectFit;
							cachedImage.LoadingPlaceholder = "image_loading.png"; 
							cachedImage.ErrorPlaceholder = "image_error.png";
							cachedImage.VerticalOptions = LayoutOptions.StartAndExpand;

							var tapGestureRecognizer = new TapGestureRecognizer();
							tapGestureRecognizer.Tapped += async (s, e) => 
							{ 
								// Ignores further thumbnail taps until the current launch or
								// prompt finishes.
								if (bLaunchingRecipe == true) return;
								bLaunchingRecipe = true;

								// The purchase prompt appears only when App.recipeLocked and the
								// recipe's own bLocked flag both hold; otherwise the recipe opens.
								if (App.recipeLocked(cookRec) && cookRec.bLocked)
								{
									App.ParseMethods.LogEvent("RecipeCategoryRecentLocked");
									var response = await DisplayAlert(AppResources.Recipe_Locked, AppResources.Recipe_Locked_Subs, AppResources.Yes_Please, AppResources.No_Thanks);
									if (response == true)
									{
										await Navigation.PushAsync(new PurchasePremium());
									}
								}
								else
								{
									App.launchPremium = false;
									App.ParseMethods.LogEvent("RecipeCategoryViewRecent");
									// recipeId is declared inside the loop, so each thumbnail's
									// handler opens its own recipe.
									await Navigation.PushModalAsync(new NewViewRecipe(recipeId));
								}

								bLaunchingRecipe = false;
							};

							cachedImage.GestureRecognizers.Add(tapGestureRecognizer);

							recentsStack.Children.Add (cachedImage);
						}
					}
				}

				// The section is shown only when at least one id resolved to a recipe.
				if (iShowing > 0)
				{
					recentViewLabel.IsVisible = true;
					recentsStack.IsVisible = true;
				}
				else
				{
					recentViewLabel.IsVisible = false;
					recentsStack.IsVisible = false;
				}
			}
		}

		#endregion

		async void Search_Tapped(object sender, EventArgs e) 
		{
			await showHideSearchBar();
		}
	}
}
