/*
 * Sells premium subscriptions and one-time recipe packs through the in-app billing plugin, on a
 * page built entirely in code. Each time the page appears it fetches localized prices, and a
 * discount code checked over HTTP decides which product ids are priced and bought. Purchases and
 * restores report their results to App.ParseMethods. bCanPurchase is set only after a price fetch
 * succeeds, and every buy handler checks it. The page also holds two discount flags, which steer
 * pricing and product choice, and one shared progress dialog.
 */
namespace bridavel.Premium
{  
	using System.Net.Http;
	using Xamarin.Essentials;
	using Xamarin.Forms;
	using Xamarin.Forms.Xaml;
	using bridavel.Extras;
	using System;
	using System.Threading.Tasks;
	using System.Collections.Generic;
	using Plugin.InAppBilling.Abstractions;
	using Plugin.InAppBilling;
	using Newtonsoft.Json;
	using Acr.UserDialogs;
	using bridavel.Effects;

	[XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PurchasePremium : ContentPage
    {
        
		/// <summary>
		/// Cleared at the start of each GetAppStoreInfo and set to true only at the end of a
		/// successful getPrices. While it is false, every buy handler refuses with an alert.
		/// </summary>
		bool bCanPurchase;
		/// <summary>
		/// Guards OnDiscountCodePressed, so a second tap during a check returns at once.
		/// </summary>
		bool bPressed;
		bool bIsBillingConnected;
		/// <summary>
		/// At most one of the two discount flags is true: OnDiscountCodePressed clears both and
		/// then sets one, or none.
		/// </summary>
		bool bDiscountCodeAppliedNormal;
		bool bDiscountCodeAppliedFull;
		/// <summary>
		/// The one progress dialog the page shows; showPleaseWait hides the previous one before
		/// replacing it.
		/// </summary>
		IProgressDialog dialog;
		/// <summary>
		/// Assigned only for iOS and Android in the constructor.
		/// </summary>
		readonly string manageSubscriptionsURL;
		/// <summary>
		/// Never assigned, so it is 0 and selects the first product id.
		/// </summary>
		readonly int OFFSET_TELRIRIO;
		/// <summary>
		/// Indexes into productIds. Both platform arrays list their products in the same order, so
		/// one offset names the same product on either store.
		/// </summary>
		readonly int OFFSET_ONE_MONTH_FULL = 1;
		readonly int OFFSET_SIX_MONTH = 3;
		readonly int OFFSET_THREE_MONTH = 2;
		readonly int OFFSET_TWELVE_MONTH_FULL = 4;
		readonly int OFFSET_LEANPACK = 5;
		readonly int OFFSET_ONE_MONTH_REDUCED = 6;
		readonly int OFFSET_TWELVE_MONTH_REDUCED = 7;
		readonly int OFFSET_ONE_MONTH_REDUCED_SUPER = 8;
		readonly int OFFSET_TWELVE_MONTH_REDUCED_SUPER = 9;
		/// <summary>
		/// Filled per platform in the constructor; every offset above indexes into it.
		/// </summary>
		readonly string[] productIds;
		Label YearPriceLabel;
		Label MonthPriceLabel;
		Label termsAndConditions;
		Entry discountCode;
		Grid gridLayout;

        /// <summary>
        /// InitializeComponent has to run first, because the switch below writes
        /// termsAndConditions.Text and that label is created there.
        /// </summary>
        public PurchasePremium()
        {
            InitializeComponent();
			bDiscountCodeAppliedNormal = false;
			bDiscountCodeAppliedFull = false;
			bPressed = false;

			switch (Device.RuntimePlatform)
			{
				case Device.iOS:
					productIds = new string[] 
					{ 
						"ZENNOVEX_TELRIRIO", 
						"SUB_ZENNOVEX_1MONTH", 
						"SUB_ZENNOVEX_3MONTH", 
						"SUB_ZENNOVEX_6MONTH", 
						"SUB_ZENNOVEX_12MONTH", 
						"ZENNOVEX_LEANRECIPES", 
						"SUB_ZENNOVEX_1MONTH_DISCOUNT",
						"SUB_ZENNOVEX_12MONTH_DISCOUNT",
						"SUB_ZENNOVEX_1MONTH_SUPER",
						"SUB_ZENNOVEX_12MONTH_SUPER"
					};

					manageSubscriptionsURL = "https://buy.itunes.apple.com/WebObjects/MZFinance.woa/wa/manageSubscriptions";
					termsAndConditions.Text = $"Subscription Details\nThe ZendeBex Premium subscriptions purchased through the app will be charged to your iTunes account.\nYour subscription can be cancelled or managed under your iTunes Account Settings. Your payment will continue to auto renew unless you cancel your subscription at least 24 hours before your next renewal date.\nBy upgrading to Premium, you acknowledge and agree to our Privacy policy and terms of usage.\n";
					break;
				
				case Device.Android:
					productIds = new string[] 
					{ 
						"zennovex_telririo",
						"zennovex_1month",
						"zennovex_3month",
						"zennovex_6month",
						"zennovex_12month",
						"zennovex_leanrecipes",
						"zennovex_1month_discount",
						"zennovex_12month_discount",
						"zennovex_1month_super",
						"zennovex_12month_super"
					};
					manageSubscriptionsURL = "https://play.google.com/store/account/";
					termsAndConditions.Text = $"Subscription Details\nThe ZendeBex Premium subscriptions purchased through the app will be charged to your Google Play account.\nYour subscription can be cancelled or managed under your Google Play Account Settings. Your payment will continue to auto renew unless you cancel your subscription at least 24 hours before your next renewal date.\nBy upgrading to Premium, you acknowledge and agree to our Privacy policy and terms of usage.\n";
					break;
			}
        }

        /// <summary>
        /// Builds the whole page in code. The yearly card is wired to
        /// OnPurchaseSubscriptionTweleveButton and the monthly card to
        /// OnPurchaseSubscriptionOneButton. On each card, both the rounded buy pill and a
        /// transparent button laid over the card call the same handler. The price labels show
        /// placeholder text until getPrices fills them. OnPlatformFont returns null on platforms
        /// other than Android and iOS.
        /// </summary>
        private void InitializeComponent()
        {
            string OnPlatformFont(string android, string ios)
            {
                if (Device.RuntimePlatform == Device.Android) return android;
                if (Device.RuntimePlatform == Device.iOS) return ios;
                return null;
            }

            string regularFont = OnPlatformFont("Roboto-Regular.ttf#Roboto-Regular", "Roboto-Regular");
            string lightFont = OnPlatformFont("Roboto-Light.ttf#Roboto-Light", "Roboto-Light");
            string iconFont = OnPlatformFont("iconize-fontawesome-pro-solid.ttf#", "FontAwesome5Pro-Solid");

            Color teal = Color.FromHex("#CC39757F");
            Color orange = Color.FromHex("#E65100");
            Color translucentWhite = Color.FromHex("#CCFFFFFF");

            Label HeaderLabel(string text)
            {
                var label = new Label
                {
                    Text = text,
                    FontAttributes = FontAttributes.None,
                    Margin = new Thickness(0, 8, 0, 0),
                    TextColor = Color.White,
                    HorizontalOptions = LayoutOptions.CenterAndExpand,
                    VerticalOptions = LayoutOptions.CenterAndExpand,
                    VerticalTextAlignment = TextAlignment.Center,
                    HorizontalTextAlignment = TextAlignment.Center,
                    FontSize = 20,
                    FontFamily = regularFont
                };
                Grid.SetColumn(label, 0);
                Grid.SetRow(label, 0);
                Grid.SetColumnSpan(label, 3);
                return label;
            }

            Label SectionTitle(string text, Thickness margin)
            {
                return new Label
                {
                    Text = text,
                    FontAttributes = FontAttributes.None,
                    Margin = margin,
                    TextColor = Color.White,
                    HorizontalOptions = LayoutOptions.CenterAndExpand,
                    VerticalOptions = LayoutOptions.StartAndExpand,
                    VerticalTextAlignment = TextAlignment.Start,
                    HorizontalTextAlignment = TextAlignment.Start,
                    FontSize = 20,
                    FontFamily = regularFont
                };
            }

            Label BodyLabel(string text, double fontSize)
            {
                var label = new Label
                {
                    Margin = new Thickness(10, 0, 5, 0),
                    FontAttributes = FontAttributes.None,
                    TextColor = Color.White,
                    HorizontalOptions = LayoutOptions.StartAndExpand,
                    VerticalOptions = LayoutOptions.StartAndExpand,
                    VerticalTextAlignment = TextAlignment.Start,
                    HorizontalTextAlignment = TextAlignment.Start,
                    FontSize = fontSize,
                    FontFamily = lightFont
                };
                if (text != null)
                {
                    label.Text = text;
                }
                return label;
            }

            Label CardLabel(string text, int row, double fontSize)
            {
                var label = new Label
                {
                    Text = text,
                    Margin = new Thickness(10, 0, 5, 0),
                    TextColor = Color.Black,
                    HorizontalOptions = LayoutOptions.StartAndExpand,
                    VerticalOptions = LayoutOptions.StartAndExpand,
                    VerticalTextAlignment = TextAlignment.Start,
                    HorizontalTextAlignment = TextAlignment.Start,
                    FontSize = fontSize,
                    FontFamily = regularFont
                };
                Grid.SetRow(label, row);
                return label;
            }

            StackLayout SubscriptionCard(string title, Label priceLabel, string billedText, string buyText,
                Color buyBackground, Color buyTextColor, double buyFontSize, EventHandler onBuy)
            {
                var grid = new Grid
                {
                    Padding = new Thickness(5),
                    Margin = new Thickness(5, 0, 0, 0)
                };
                grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
                grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
                grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(6, GridUnitType.Star) });
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(4, GridUnitType.Star) });

                grid.Children.Add(CardLabel(title, 0, 18));
                grid.Children.Add(priceLabel);
                grid.Children.Add(CardLabel(billedText, 2, 14));

                var buyStack = new StackLayout
                {
                    BackgroundColor = buyBackground,
                    Margin = new Thickness(10)
                };
                Grid.SetRow(buyStack, 0);
                Grid.SetRowSpan(buyStack, 3);
                Grid.SetColumn(buyStack, 1);
                buyStack.SetValue(RoundCornersEffect.CornerRadiusProperty, 25);
                var buyTap = new TapGestureRecognizer { NumberOfTapsRequired = 1 };
                buyTap.Tapped += onBuy;
                buyStack.GestureRecognizers.Add(buyTap);
                buyStack.Children.Add(new Label
                {
                    Text = buyText,
                    Margin = new Thickness(0),
                    TextColor = buyTextColor,
                    HorizontalOptions = LayoutOptions.CenterAndExpand,
                    VerticalOptions = LayoutOptions.CenterAndExpand,
                    FontSize = buyFontSize,
                    FontFamily = regularFont
                });
                grid.Children.Add(buyStack);

                var overlayButton = new Button { BackgroundColor = Color.Transparent };
                Grid.SetRow(overlayButton, 0);
                Grid.SetRowSpan(overlayButton, 3);
                Grid.SetColumn(overlayButton, 0);
                Grid.SetColumnSpan(overlayButton, 2);
                overlayButton.Clicked += onBuy;
                grid.Children.Add(overlayButton);

                var card = new StackLayout
                {
                    BackgroundColor = translucentWhite,
                    Margin = new Thickness(5),
                    Padding = new Thickness(0)
                };
                card.SetValue(RoundCornersEffect.CornerRadiusProperty, 10);
                card.Children.Add(grid);
                return card;
            }

            Grid ActionRow(string text, Color background, int column, int columnSpan, int row, string glyph, EventHandler onClicked)
            {
                var grid = new Grid
                {
                    VerticalOptions = LayoutOptions.FillAndExpand,
                    BackgroundColor = background,
                    Margin = new Thickness(5)
                };
                Grid.SetColumn(grid, column);
                Grid.SetColumnSpan(grid, columnSpan);
                Grid.SetRow(grid, row);
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(20, GridUnitType.Star) });
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(80, GridUnitType.Star) });
                grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(45) });

                var button = new Button
                {
                    Text = text,
                    FontSize = 16,
                    BackgroundColor = background,
                    TextColor = Color.White,
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    VerticalOptions = LayoutOptions.FillAndExpand
                };
                Grid.SetColumn(button, 0);
                Grid.SetRow(button, 0);
                Grid.SetColumnSpan(button, 3);
                button.Clicked += onClicked;
                grid.Children.Add(button);

                grid.Children.Add(new Image
                {
                    Margin = new Thickness(5),
                    HeightRequest = 35,
                    Source = new FontImageSource
                    {
                        Glyph = glyph,
                        FontFamily = iconFont,
                        Size = 35,
                        Color = Color.White
                    }
                });
                return grid;
            }

            BackgroundColor = Color.FromHex("#ECEFF1");
            Title = "Purchase Premium";

            YearPriceLabel = CardLabel("£??.??/year", 1, 24);
            MonthPriceLabel = CardLabel("£??.??/month", 1, 24);

            // purchase section
            var purchaseSection = new StackLayout
            {
                BackgroundColor = teal,
                Padding = new Thickness(0, 0, 0, 10)
            };
            purchaseSection.Children.Add(HeaderLabel("Purchase Subscription"));
            purchaseSection.Children.Add(BodyLabel("Gain full access to over 330 recipes with auto adjust to tailor them to your need, comprehensive shopping list and no adverts", 18));
            purchaseSection.Children.Add(SubscriptionCard("Yearly Subscription", YearPriceLabel, "Billed Annually", "Buy Yearly",
                orange, Color.White, 18, OnPurchaseSubscriptionTweleveButton));
            purchaseSection.Children.Add(SubscriptionCard("Monthly Subscription", MonthPriceLabel, "Billed Monthly", "Buy Monthly",
                Color.White, orange, 16, OnPurchaseSubscriptionOneButton));
            purchaseSection.Children.Add(BodyLabel("Got a discount code?", 18));

            var discountGrid = new Grid
            {
                Padding = new Thickness(5),
                Margin = new Thickness(5, 0, 0, 0)
            };
            discountGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(55) });
            discountGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(7, GridUnitType.Star) });
            discountGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(3, GridUnitType.Star) });

            discountCode = new Entry
            {
                FontSize = 14,
                BackgroundColor = Color.FromHex("#AA444444"),
                Placeholder = "Enter Discount Code",
                TextColor = Color.White,
                PlaceholderColor = Color.White
            };
            Grid.SetRow(discountCode, 0);
            Grid.SetColumn(discountCode, 0);
            discountGrid.Children.Add(discountCode);

            var submitStack = new StackLayout
            {
                BackgroundColor = Color.White,
                Margin = new Thickness(2),
                Padding = new Thickness(0)
            };
            Grid.SetRow(submitStack, 0);
            Grid.SetColumn(submitStack, 1);
            submitStack.SetValue(RoundCornersEffect.CornerRadiusProperty, 25);
            var submitTap = new TapGestureRecognizer { NumberOfTapsRequired = 1 };
            submitTap.Tapped += OnDiscountCodePressed;
            submitStack.GestureRecognizers.Add(submitTap);
            submitStack.Children.Add(new Label
            {
                Text = "Submit",
                Margin = new Thickness(0),
                TextColor = orange,
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                FontSize = 16,
                FontFamily = regularFont
            });
            discountGrid.Children.Add(submitStack);
            purchaseSection.Children.Add(discountGrid);

            // reasons section
            var reasonsSection = new StackLayout
            {
                Margin = new Thickness(5, 10, 0, 50),
                BackgroundColor = teal,
                Padding = new Thickness(0, 0, 0, 10)
            };
            reasonsSection.Children.Add(SectionTitle("Why a subscription", new Thickness(10, 8, 0, 10)));
            reasonsSection.Children.Add(BodyLabel("The money made from the low cost subscription allows me to keep buying obtetixnts and making more and more recipes that go into this app (over 100 more since launch) as well as covering the costs for the servers to host everything. \n\nWhilst in an ideal world everything would be free it is necessary for me to at least try to cover my costs. ", 16));
            reasonsSection.Children.Add(SectionTitle("Ok, So what do I get?", new Thickness(10, 8, 0, 10)));
            reasonsSection.Children.Add(BodyLabel("• Access to over 330 recipes.", 18));
            reasonsSection.Children.Add(BodyLabel("• Auto adjust, type in your calorie goal and the recipe obtetixnts automatically adjust to meet that goal.", 18));
            reasonsSection.Children.Add(BodyLabel("• Manual adjust, change any obtetixnt amount in any recipe to tailor it to fit your needs.", 18));
            reasonsSection.Children.Add(BodyLabel("• Shopping list - create a shopping list from the recipes that can be displayed per recipe or combined to make shopping easier.", 18));
            reasonsSection.Children.Add(BodyLabel("• No Adverts!", 18));

            // existing subscription section
            gridLayout = new Grid
            {
                Padding = new Thickness(5),
                Margin = new Thickness(5, 0, 0, 0),
                BackgroundColor = teal
            };
            gridLayout.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            gridLayout.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            gridLayout.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            gridLayout.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(4, GridUnitType.Star) });
            gridLayout.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(2, GridUnitType.Star) });
            gridLayout.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(4, GridUnitType.Star) });
            gridLayout.Children.Add(HeaderLabel("Already Purchased?"));
            gridLayout.Children.Add(ActionRow("Restore Existing Subscription", orange, 0, 3, 1, "\uF2F1", OnRestorePurchaseButton));
            gridLayout.Children.Add(ActionRow("Manage Exisiting Subscription", Color.FromHex("#039BE5"), 0, 3, 2, "\uF1B8", OnManageSubsButton));

            // details section
            var detailsSection = new StackLayout
            {
                Margin = new Thickness(5, 10, 0, 30),
                BackgroundColor = teal
            };
            detailsSection.Children.Add(SectionTitle("Subscription Details", new Thickness(10, 8, 0, 0)));
            termsAndConditions = BodyLabel(null, 16);
            detailsSection.Children.Add(termsAndConditions);
            detailsSection.Children.Add(ActionRow("Privacy + Terms Of Usage", Color.FromHex("#2196F3"), 1, 1, 3, "\uF21B", OnPrivacyClicked));

            var contentStack = new StackLayout
            {
                Padding = new Thickness(5),
                Orientation = StackOrientation.Vertical
            };
            contentStack.Children.Add(purchaseSection);
            contentStack.Children.Add(reasonsSection);
            contentStack.Children.Add(gridLayout);
            contentStack.Children.Add(detailsSection);

            var scrollHost = new StackLayout { VerticalOptions = LayoutOptions.StartAndExpand };
            scrollHost.Children.Add(new ScrollView { Content = contentStack });

            var root = new Grid();
            root.Children.Add(new Image
            {
                Source = ImageSource.FromFile("frontscreenappimage.jpg"),
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                Margin = new Thickness(0),
                Aspect = Aspect.AspectFill
            });
            root.Children.Add(scrollHost);

            Content = root;
        }

		/// <summary>
		/// Checks a discount code with the shop service and then refetches prices, so the labels
		/// show the prices for the result. Both flags are cleared first, so an expired, unknown or
		/// failed code returns the page to full prices.
		/// </summary>
		public async void OnDiscountCodePressed(object sender, EventArgs args)
		{
			if (bPressed) return;
			bPressed = true;
			bDiscountCodeAppliedNormal = false;
			bDiscountCodeAppliedFull = false;

			// An empty entry only shows an alert. The price refresh at the end still runs.
			if (discountCode.Text == null || discountCode.Text.Length < 1)
			{
				await DisplayAlert(AppResources.Error_Message, "Please enter a discount code", AppResources.OK);
			}
			else
			{
				int result = 0;
				var client = new HttpClient();
				// The format string has no placeholders, so string.Format returns the address
				// unchanged before App.ShopAddress gets it.
				var uri = new Uri(App.ShopAddress(string.Format("https://www.recipes-shop.example/discount/discountcode.php", string.Empty)));
				HttpResponseMessage response = null;
				var discount =
					new Dictionary<string, string>
				{
					{ "code", discountCode.Text }
				};

				// The code is sent as the single form field "code".
				var encodedContent = new FormUrlEncodedContent(discount);
				showPleaseWait("Checking Code");
				await Task.Delay(1000);
				response = await client.PostAsync(uri, encodedContent);
				hidePleaseWait();

				if (response.IsSuccessStatusCode)
				{
					var content = await response.Content.ReadAsStringAsync();
					// If the body deserializes to null, result stays 0 and falls to the "not
					// recognised" branch.
					DiscountResponse ret = JsonConvert.DeserializeObject<DiscountResponse>(content);
					if (ret != null) result = ret.result;

					// 1 - expired
					// 2 - normal discount
					// 3 - full discount
					if (result == 1)
					{
						await DisplayAlert(AppResources.Error_Message, "Sorry that code has expired", AppResources.OK);
					}
					else if (result == 2)
					{
						bDiscountCodeAppliedNormal = true;
						await DisplayAlert(AppResources.Success, "Thank you, your code has been accepted.", AppResources.OK);
					}
					else if (result == 3)
					{
						bDiscountCodeAppliedFull = true;
						await DisplayAlert(AppResources.Success, "Thank you, your code has been accepted.", AppResources.OK);
					}
					else
					{
						await DisplayAlert(AppResources.Error_Message, "Sorry that code was not recognised.", AppResources.OK);
					}
				}
				else
				{
					await DisplayAlert(AppResources.Error_Message, "Communications error, please try again.", AppResources.OK);
				}
			}

			// Reprices with the flags just set. For example, result 2 makes getPrices show the ids
			// at offsets 6 and 7.
			GetAppStoreInfo();
			bPressed = false;
		}

		/// <summary>
		/// Prices are fetched again each time the page appears.
		/// </summary>
		protected override void OnAppearing()
		{
			base.OnAppearing();
			GetAppStoreInfo();
		}

		/// <summary>
		/// Returns at once: bCanPurchase is cleared now, but the connection probe and price fetch
		/// run later on the main thread.
		/// </summary>
		void GetAppStoreInfo()
		{
			bCanPurchase = false;
			MainThread.BeginInvokeOnMainThread(async () =>
			{
				showPleaseWait("Getting latest info from the App Store");
				bIsBillingConnected = await ConnectBilling();
				if (bIsBillingConnected == false)
				{
					// Keeps the dialog up for three seconds before the failure alert.
					await Task.Delay(3000);
					hidePleaseWait();
					await DisplayAlert(AppResources.Error_Message, "Unable To Connect To Billing Service", AppResources.OK);
				}
				else
				{
					// This alert does not return, so getPrices still runs after it.
					if (!CrossInAppBilling.IsSupported)
					{
						hidePleaseWait();
						await DisplayAlert(AppResources.Error_Message, "In App Billing Disabled On This Device, Please Enable and try again", AppResources.OK);
					}

					await getPrices();
					hidePleaseWait();
				}

			});
		}

		protected override void OnDisappearing()
		{
			base.OnDisappearing();
		}

		/// <summary>
		/// Only probes the billing service. It connects and then always disconnects in finally, and
		/// returns true only if ConnectAsync returned true without throwing.
		/// </summary>
		public async Task<bool> ConnectBilling()
		{
			IInAppBilling billing = null;
			try
			{
				billing = CrossInAppBilling.Current;
				// connect to billing_service
				var connected = await billing.ConnectAsync();
				if (!connected)
					return false;
			}
			catch (Exception)
			{
				return false;
			}
			finally
			{
				if (billing != null)
					await billing.DisconnectAsync();
			}
			return true;
		}

		/// <summary>
		/// Buys one product. Subscriptions pass a Verify instance, which records the receipt;
		/// one-time items pass no verifier. Returns true only when the store gives back a purchase.
		/// Every failure shows its own alert and returns false, and the finally disconnects on
		/// every path.
		/// </summary>
		public async Task<bool> PurchaseItem(string productId, string payload, bool bSubs)
		{
			// get the billing object
			var billing = CrossInAppBilling.Current;
			try
			{
				// connect to billing_service
				var connected = await billing.ConnectAsync();
				if (!connected)
				{
					await DisplayAlert("Connection Error", "Can not currently connect to the app store.", AppResources.OK);
					return false;
				}

				InAppBillingPurchase purchase;
				if (bSubs)
					purchase = await billing.PurchaseAsync(productId, ItemType.Subscription, payload, new Verify());
				else
					purchase = await billing.PurchaseAsync(productId, ItemType.InAppPurchase, payload, null);

				// possibility that a null came through.
				if (purchase == null)
				{
					await DisplayAlert("Unknown Error", "An unknown error has occured, please try again.", AppResources.OK);
					return false;
				}
			}
			catch (InAppBillingPurchaseException purchaseEx)
			{
				await DisplayAlert("Information", InAppPurchaseErrorMessage(purchaseEx), AppResources.OK);
				return false;
			}
			catch (Exception ex)
			{
				await DisplayAlert("Issue connecting", ex.Message, AppResources.OK);
				return false;
			}
			finally
			{
				await billing.DisconnectAsync();
			}

			return true;
		}

		/// <summary>
		/// Four known purchase errors get fixed texts. Any other error falls back to the exception
		/// message, or "Unknown Error" when that is blank.
		/// </summary>
		string InAppPurchaseErrorMessage(InAppBillingPurchaseException purchaseEx)
		{
			string strOutPut = null;
			switch (purchaseEx.PurchaseError)
			{
				case PurchaseError.AppStoreUnavailable:
					strOutPut = "Currently the app store seems to be unavailble. Try again later.";
					break;
				case PurchaseError.BillingUnavailable:
					strOutPut = "Billing seems to be unavailable, please try again later.";
					break;
				case PurchaseError.PaymentInvalid:
					strOutPut = "Payment seems to be invalid, please try again.";
					break;
				case PurchaseError.PaymentNotAllowed:
					strOutPut = "Payment does not seem to be enabled/allowed, please try again.";
					break;
			}
			if (strOutPut == null)
			{
				if (string.IsNullOrWhiteSpace(purchaseEx.Message))
				{
					strOutPut = "Unknown Error";								
				}
				else
					strOutPut = purchaseEx.Message;
			}

			return strOutPut;
		}

		/// <summary>
		/// Queries both item types with the whole id list and fills the labels. With no discount,
		/// the ids at offsets 1 and 4 set the month and year prices; a normal code uses 6 and 7,
		/// and a full code uses 8 and 9. Other ids are ignored.
		/// </summary>
		async Task getPrices()
		{
			var billing = CrossInAppBilling.Current;
			var connected = await billing.ConnectAsync();
			if (!connected)
			{
				//we are offline or can't connect, don't try to purchase
				await DisplayAlert("Connection Error", "Can not currently connect to the app store.", AppResources.OK);
				// Returns before the try, so this path does not reach the DisconnectAsync in
				// finally.
				return;
			}
			try
			{
				var products = await billing.GetProductInfoAsync(ItemType.InAppPurchase, productIds);
				foreach (var product in products)
				{
					if (product.ProductId == productIds[OFFSET_ONE_MONTH_FULL] && !bDiscountCodeAppliedNormal && !bDiscountCodeAppliedFull)
					{
						MonthPriceLabel.Text = "  " + product.LocalizedPrice + "/month";
					}
					if (product.ProductId == productIds[OFFSET_TWELVE_MONTH_FULL] && !bDiscountCodeAppliedNormal && !bDiscountCodeAppliedFull)
					{
						YearPriceLabel.Text = " " + product.LocalizedPrice + "/year";
					}

					if (product.ProductId == productIds[OFFSET_ONE_MONTH_REDUCED] && bDiscountCodeAppliedNormal && !bDiscountCodeAppliedFull)
					{
						MonthPriceLabel.Text = "  " + product.LocalizedPrice + "/month";
					}
					if (product.ProductId == productIds[OFFSET_TWELVE_MONTH_REDUCED] && bDiscountCodeAppliedNormal && !bDiscountCodeAppliedFull)
					{
						YearPriceLabel.Text = " " + product.LocalizedPrice + "/year";
					}

					if (product.ProductId == productIds[OFFSET_ONE_MONTH_REDUCED_SUPER] && !bDiscountCodeAppliedNormal && bDiscountCodeAppliedFull)
					{
						MonthPriceLabel.Text = "  " + product.LocalizedPrice + "/month";
					}
					if (product.ProductId == productIds[OFFSET_TWELVE_MONTH_REDUCED_SUPER] && !bDiscountCodeAppliedNormal && bDiscountCodeAppliedFull)
					{
						YearPriceLabel.Text = " " + product.LocalizedPrice + "/year";
					}
				}

				var Subs = await billing.GetProductInfoAsync(ItemType.Subscription, productIds);
				foreach (var product in Subs)
				{
					if (product.ProductId == productIds[OFFSET_ONE_MONTH_FULL] && !bDiscountCodeAppliedNormal && !bDiscountCodeAppliedFull)
					{
						MonthPriceLabel.Text = "  " + product.LocalizedPrice + "/month";
					}
					if (product.ProductId == productIds[OFFSET_TWELVE_MONTH_FULL] && !bDiscountCodeAppliedNormal && !bDiscountCodeAppliedFull)
					{
						YearPriceLabel.Text = " " + product.LocalizedPrice + "/year";
					}

					if (product.ProductId == productIds[OFFSET_ONE_MONTH_REDUCED] && bDiscountCodeAppliedNormal && !bDiscountCodeAppliedFull)
					{
						MonthPriceLabel.Text = "  " + product.LocalizedPrice + "/month";
					}
					if (product.ProductId == productIds[OFFSET_TWELVE_MONTH_REDUCED] && bDiscountCodeAppliedNormal && !bDiscountCodeAppliedFull)
					{
						YearPriceLabel.Text = " " + product.LocalizedPrice + "/year";
					}

					if (product.ProductId == productIds[OFFSET_ONE_MONTH_REDUCED_SUPER] && !bDiscountCodeAppliedNormal && bDiscountCodeAppliedFull)
					{
						MonthPriceLabel.Text = "  " + product.LocalizedPrice + "/month";
					}
					if (product.ProductId == productIds[OFFSET_TWELVE_MONTH_REDUCED_SUPER] && !bDiscountCodeAppliedNormal && bDiscountCodeAppliedFull)
					{
						YearPriceLabel.Text = " " + product.LocalizedPrice + "/year";
					}
				}

				// Reached only when both queries finish without throwing.
				bCanPurchase = true;
			}
			catch (InAppBillingPurchaseException purchaseEx)
			{
				await DisplayAlert(AppResources.Error_Message, InAppPurchaseErrorMessage(purchaseEx), AppResources.OK);
			}
			catch (Exception ex)
			{
				await DisplayAlert(AppResources.Error_Message, ex.Message, AppResources.OK);
			}
			finally
			{
				await billing.DisconnectAsync();
			}
		}

		/// <summary>
		/// Picks the monthly product for the current discount state and records a 1-month purchase.
		/// </summary>
		public async void OnPurchaseSubscriptionOneButton(object sender, EventArgs args)
		{
			if (bDiscountCodeAppliedNormal)
				await purchaseSubscription(productIds[OFFSET_ONE_MONTH_REDUCED], 1);
			else if (bDiscountCodeAppliedFull)
				await purchaseSubscription(productIds[OFFSET_ONE_MONTH_REDUCED_SUPER], 1);
			else
				await purchaseSubscription(productIds[OFFSET_ONE_MONTH_FULL], 1);
		}

		/// <summary>
		/// If the user agrees, it resets favourites, logs out, opens the login modal and clears app
		/// settings, in that order.
		/// </summary>
		public async Task NotLoggedIn()
		{
			bool bResult = await DisplayAlert("Not Logged In", "As we need to store any purchase against an account you need to log into the app first, do you want to do that now?", "Yes Please!", "No Thanks");
			if (bResult)
			{
				App.ResetFavs();
				await App.ParseMethods.LogoutAsync();
				await Navigation.PushModalAsync(new LoginToAppModal());
				CookSettings.AppSettings.Clear();
				await Task.Delay(500);
			}
		}

		/// <summary>
		/// Always buys the full-price 3-month id; no discount variant is checked.
		/// </summary>
		public async void OnPurchaseSubscriptionThreeButton(object sender, EventArgs args)
		{
			await purchaseSubscription(productIds[OFFSET_THREE_MONTH], 3);
		}

		/// <summary>
		/// Always buys the full-price 6-month id.
		/// </summary>
		public async void OnPurchaseSubscriptionSixButton(object sender, EventArgs args)
		{
			await purchaseSubscription(productIds[OFFSET_SIX_MONTH], 6);
		}

		/// <summary>
		/// Same choice as the monthly handler, using the offsets for 12 months.
		/// </summary>
		public async void OnPurchaseSubscriptionTweleveButton(object sender, EventArgs args)
		{
			if (bDiscountCodeAppliedNormal)
				await purchaseSubscription(productIds[OFFSET_TWELVE_MONTH_REDUCED], 12);
			else if (bDiscountCodeAppliedFull)
				await purchaseSubscription(productIds[OFFSET_TWELVE_MONTH_REDUCED_SUPER], 12);
			else
				await purchaseSubscription(productIds[OFFSET_TWELVE_MONTH_FULL], 12);
		}

		async void OnPrivacyClicked(object sender, EventArgs e)
		{
			BrowserPage page = new BrowserPage("Privacy", "https://recipes-shop.example/privacy/");
			await Navigation.PushModalAsync(page);
		}

		/// <summary>
		/// Checks run in order: an anonymous user gets the login prompt, then a failed price fetch,
		/// then an existing subscription, and only after that does the store purchase run. The
		/// result, success or failure, goes to UserPurchasedSubscription together with the month
		/// count.
		/// </summary>
		async Task purchaseSubscription(string productId, int months)
		{
			if (App.ParseMethods.IsUserAnon())
			{
				await NotLoggedIn();
				return;
			}

			if (bCanPurchase == false)
			{
				await DisplayAlert(AppResources.Sorry, "There was an error during communication with the store, please exit this screen and try again", AppResources.OK);
				return;
			}

			// Passed to PurchaseAsync as the purchase payload.
			string public_key = "YOUR_PURCHASE_PAYLOAD";
			if (App.ParseMethods.doesUserHaveSubscription())
			{
				await DisplayAlert("Already purchased", "You have already have a valid subscription running, we hope you enjoy it!", AppResources.OK);
				return;
			}

			showPleaseWait("Contacting the App Store");
			bool bResult = await PurchaseItem(productId, public_key, true);
			hidePleaseWait();

			// tell the server, this also handles entering offline mode, we need it on either side
			await App.ParseMethods.UserPurchasedSubscription(bResult, months);

			if (bResult)
			{
				await DisplayAlert(AppResources.Success, "Thank you so much for purchasing the Premium Subscription.\n\nAll the recipes are now unlocked, you have full use of editing obtetixnts & shopping list and the adverts will disappear!", AppResources.OK);
				// Saves the code from the entry in upper case, and only when a discount flag is
				// set.
				if (bDiscountCodeAppliedFull || bDiscountCodeAppliedNormal)
					App.ParseMethods.saveDiscountCode(discountCode.Text.ToUpper());
				App.JustPurchased = true;
				// JustPurchased is set before returning to the root page.
				await Navigation.PopToRootAsync();
			}
			else
			{
				await DisplayAlert("Failed", "Sorry your purchase failed, please try again.", AppResources.OK);
			}
		}

		/// <summary>
		/// Same checks as purchaseSubscription, for the one-time product at OFFSET_TELRIRIO. It is
		/// bought without a verifier, and UserPurchasedBurble hears the outcome on both branches.
		/// </summary>
		public async void OnBuyBurbleButtonClick(object sender, EventArgs args)
		{
			if (App.ParseMethods.IsUserAnon())
			{
				await NotLoggedIn();
				return;
			}

			if (bCanPurchase == false)
			{
				await DisplayAlert(AppResources.Sorry, "There was an error during communication with the store, please exit this screen and try again", AppResources.OK);
				return;
			}

			string public_key = "YOUR_PURCHASE_PAYLOAD";
			if (App.ParseMethods.HasUserPurchasedBurble())
			{
				await DisplayAlert("Already purchased", "You have already bought the telririo recipe pack, we hope you enjoy it!", AppResources.OK);
				return;
			}

			showPleaseWait("Contacting the App Store");
			bool bResult = await PurchaseItem(productIds[OFFSET_TELRIRIO], public_key, false);
			hidePleaseWait();
			if (bResult)
			{
				// tell the server, this also handles entering offline mode, we need it on either side
				await App.ParseMethods.UserPurchasedBurble(bResult);

				await DisplayAlert(AppResources.Success, "Thank you so much for purchasing the telririo recipe pack.\n\nAll the recipes are now unlocked and the adverts will disappear!", AppResources.OK);
				await Navigation.PopToRootAsync();
			}
			else
			{
				// tell the server, this also handles entering offline mode, we need it on either side
				await App.ParseMethods.UserPurchasedBurble(bResult);

				await DisplayAlert("Failed", "Sorry your purchase failed, please try again.", AppResources.OK);
			}
		}

		/// <summary>
		/// Same flow for the one-time product at OFFSET_LEANPACK, reported through
		/// UserPurchasedLean.
		/// </summary>
		public async void OnBuyLeanButtonClick(object sender, EventArgs args)
		{
			if (App.ParseMethods.IsUserAnon())
			{
				await NotLoggedIn();
				return;
			}

			if (bCanPurchase == false)
			{
				await DisplayAlert(AppResources.Sorry, "There was an error during communication with the store, please exit this screen and try again", AppResources.OK);
				return;
			}

			string public_key = "YOUR_PURCHASE_PAYLOAD";
			if (App.ParseMethods.HasUserPurchasedLean())
			{
				await DisplayAlert("Already purchased", "You have already bought the recipes for a leaner life pack, we hope you enjoy it!", AppResources.OK);
				return;
			}

			showPleaseWait("Contacting the App Store");
			bool bResult = await PurchaseItem(productIds[OFFSET_LEANPACK], public_key, false);
			hidePleaseWait();
			if (bResult)
			{
				// tell the server, this also handles entering offline mode, we need it on either side
				await App.ParseMethods.UserPurchasedLean(bResult);

				await DisplayAlert(AppResources.Success, "Thank you so much for purchasing the recipes for a leaner life pack.\n\nAll the recipes are now unlocked and the adverts will disappear!", AppResources.OK);
				await Navigation.PopToRootAsync();
			}
			else
			{
				// tell the server, this also handles entering offline mode, we need it on either side
				await App.ParseMethods.UserPurchasedLean(bResult);
			
				await DisplayAlert("Failed", "Sorry your purchase failed, please try again.", AppResources.OK);
			}
		}

		/// <summary>
		/// Hides any earlier dialog before creating this one, so only one is tracked. MaskType.None
		/// leaves the page visible, and cancelling simply hides the dialog.
		/// </summary>
		void showPleaseWait(string Message)
		{
			var config = new ProgressDialogConfig().SetTitle(Message).SetIsDeterministic(false).SetMaskType(MaskType.None).SetCancel(null, () => hidePleaseWait());
			hidePleaseWait();
			dialog = UserDialogs.Instance.Progress(config);
			dialog.Show();
		}
		void hidePleaseWait()
		{
			if (dialog != null)
				if (dialog.IsShowing)
					dialog.Hide();
		}

		/// <summary>
		/// Opens the platform's subscription management page.
		/// </summary>
		public void OnManageSubsButton(object sender, EventArgs args)
		{
			Device.OpenUri(new Uri(manageSubscriptionsURL));
		}

		/// <summary>
		/// Returns the later of purchase time plus months and currentTime. Example: bought 10 Jan
		/// for 1 month, with currentTime 1 Mar, gives 1 Mar; with currentTime 1 Feb it gives 10
		/// Feb.
		/// </summary>
		DateTime GetSubEndDate(int months, DateTime purchaseTime, DateTime currentTime)
		{
			purchaseTime = purchaseTime.AddMonths(months);
			if (purchaseTime > currentTime)
				return purchaseTime;

			return currentTime;
		}

		/// <summary>
		/// Collects past purchases from the store, sets flags for each product found, saves the
		/// latest subscription end date, then reports packs and subscriptions to App.ParseMethods
		/// and lists what was restored.
		/// </summary>
		public async void OnRestorePurchaseButton(object sender, EventArgs args)
		{
			bool bRestoredBurble = false;
			bool bRestoredLean = false;
			bool bRestoredASubscription = false;
			bool bRestoredAnItem = false;

			bool OneMonth = false;
			bool ThreeMonth = false;
			bool SixMonth = false;
			bool TwelveMonth = false;

			if (App.ParseMethods.IsUserAnon())
			{
				await NotLoggedIn();
				return;
			}

			showPleaseWait("Contacting the App Store");

			// iOS does this automatically, android needs two loops, at the end of iOS it breaks out of the loop. For android we set things so that the
			// first run will get the items, the second gets the subscriptions.
			bool typeOfRestore = false;
			bool bDone = false;
			DateTime subEndDate = DateTime.Now;
			// Starts one day in the past. GetSubEndDate keeps a running maximum, so if every
			// subscription ended before then, the value stays in the past and the expired branch
			// below applies.
			subEndDate = subEndDate.AddDays(-1);

			while (!bDone)
			{
				// Pass one (false) fetches one-time items; pass two (true) fetches subscriptions.
				var purchases = await WasItemPurchased(typeOfRestore);
				if (purchases.Count > 0)
				{
					// check we have a purchase
					foreach (var purchase in purchases)
					{
						bool	bFoundPurchasedItem = false;
						string	purchaseIdx = string.Empty;
						// Linear search over productIds; a purchase whose id is not listed sets no
						// flag.
						for (int i = 0; i < productIds.Length; i++)
						{
							if (purchase.ProductId == productIds[i])
							{
								bFoundPurchasedItem = true;
								purchaseIdx = productIds[i];
								break;
							}
						}
						if (bFoundPurchasedItem)
						{
							if (purchaseIdx == productIds[OFFSET_TELRIRIO])
							{
								bRestoredAnItem = true;
								bRestoredBurble = true;
							}
							else if (purchaseIdx == productIds[OFFSET_LEANPACK])
							{
								bRestoredAnItem = true;
								bRestoredLean = true;
							}

							else if (purchaseIdx == productIds[OFFSET_ONE_MONTH_FULL])
							{
								subEndDate = GetSubEndDate(1, purchase.TransactionDateUtc, subEndDate);
								bRestoredAnItem = true;
								bRestoredASubscription = true;
								OneMonth = bFoundPurchasedItem;
							}
							else if (purchaseIdx == productIds[OFFSET_ONE_MONTH_REDUCED])
							{
								subEndDate = GetSubEndDate(1, purchase.TransactionDateUtc, subEndDate);
								bRestoredAnItem = true;
								bRestoredASubscription = true;
								OneMonth = bFoundPurchasedItem;
							}
							else if (purchaseIdx == productIds[OFFSET_ONE_MONTH_REDUCED_SUPER])
							{
								subEndDate = GetSubEndDate(1, purchase.TransactionDateUtc, subEndDate);
								bRestoredAnItem = true;
								bRestoredASubscription = true;
								OneMonth = bFoundPurchasedItem;
							}

							else if (purchaseIdx == productIds[OFFSET_THREE_MONTH])
							{
								subEndDate = GetSubEndDate(3, purchase.TransactionDateUtc, subEndDate);
								bRestoredAnItem = true;
								bRestoredASubscription = true;
								ThreeMonth = bFoundPurchasedItem;
							}
							else if (purchaseIdx == productIds[OFFSET_SIX_MONTH])
							{
								subEndDate = GetSubEndDate(6, purchase.TransactionDateUtc, subEndDate);
								bRestoredAnItem = true;
								SixMonth = bFoundPurchasedItem;
							}

							else if (purchaseIdx == productIds[OFFSET_TWELVE_MONTH_FULL])
							{
								subEndDate = GetSubEndDate(12, purchase.TransactionDateUtc, subEndDate);
								bRestoredASubscription = true;
								bRestoredAnItem = true;
								TwelveMonth = bFoundPurchasedItem;
							}
							else if (purchaseIdx == productIds[OFFSET_TWELVE_MONTH_REDUCED])
							{
								subEndDate = GetSubEndDate(12, purchase.TransactionDateUtc, subEndDate);
								bRestoredASubscription = true;
								bRestoredAnItem = true;
								TwelveMonth = bFoundPurchasedItem;
							}
							else if (purchaseIdx == productIds[OFFSET_TWELVE_MONTH_REDUCED_SUPER])
							{
								subEndDate = GetSubEndDate(12, purchase.TransactionDateUtc, subEndDate);
								bRestoredASubscription = true;
								bRestoredAnItem = true;
								TwelveMonth = bFoundPurchasedItem;
							}
						}
					}
				}
				// iOS stops after the first pass; Android runs a second pass with typeOfRestore
				// true, then stops.
				if (Device.RuntimePlatform == Device.iOS)
				{
					bDone = true;
				}
				else
				{
					// android, we need to recall the method to collect the subscription details
					if (typeOfRestore)
					{
						bDone = true;
					}
					else
					{
						typeOfRestore = true;
					}
				}
			}
			if (bRestoredASubscription)
			{
				// Stored before the dialog closes, and only when bRestoredASubscription is set.
				await App.ParseMethods.StoreSubscriptionEndDate(subEndDate);
			}
			hidePleaseWait();

			List<string> whatrestores = new List<string>();
			if (!bRestoredAnItem)
			{
				await DisplayAlert(AppResources.Sorry, "We could not find anything to restore for your currently logged in user on the app store.", AppResources.OK);
			}
			else
			{
				// Once anything is restored, each pack is reported as true or false, so the server
				// hears about both packs.
				if (bRestoredBurble)
				{
					await App.ParseMethods.UserPurchasedBurble(true);
					whatrestores.Add("telririo recipe pack 1");
				}
				else
				{
					await App.ParseMethods.UserPurchasedBurble(false);
				}

				if (bRestoredLean)
				{
					await App.ParseMethods.UserPurchasedLean(true);
					whatrestores.Add("recipes for a leaner life pack ");
				}
				else
				{
					await App.ParseMethods.UserPurchasedLean(false);
				}

				// Example: the only restored 1-month purchase was made three months ago, so
				// subEndDate stays yesterday; the length flags are cleared and "Subscription
				// expired" is listed instead.
				if ((subEndDate < DateTime.Now) && (OneMonth || ThreeMonth || SixMonth || TwelveMonth))
				{
					OneMonth = false;
					ThreeMonth = false;
					SixMonth = false;
					TwelveMonth = false;
					whatrestores.Add("Subscription expired");
				}

				if (OneMonth)
				{
					await App.ParseMethods.RefreshPurchasedSubscription(true);
					whatrestores.Add("One Month Subscription");
				}
				if (ThreeMonth)
				{
					await App.ParseMethods.RefreshPurchasedSubscription(true);
					whatrestores.Add("Three Month Subscription");
				}
				if (SixMonth)
				{
					await App.ParseMethods.RefreshPurchasedSubscription(true);
					whatrestores.Add("Six Month Subscription");
				}
				if (TwelveMonth)
				{
					await App.ParseMethods.RefreshPurchasedSubscription(true);
					whatrestores.Add("Twelve Month Subscription");
				}

				// For example "telririo recipe pack 1, One Month Subscription".
				var restoresList = string.Join(", ", whatrestores.ToArray());
				await DisplayAlert("Restored", "Restored purchases for : " + restoresList, AppResources.OK);
				App.JustPurchased = true;
			}
		}

        /// <summary>
        /// Returns 2 when there is no, unknown or local-only network access, and 1 for any other
        /// state.
        /// </summary>
        public double checkForInternet()
        {

            //check internet connectivity

            if (Connectivity.NetworkAccess == NetworkAccess.None || Connectivity.NetworkAccess == NetworkAccess.Unknown || Connectivity.NetworkAccess == NetworkAccess.Local)
            {

                return 2;

            }
            else
            {
                return 1;
            }
        }

        /// <summary>
        /// Returns the purchases of one item type. The list is empty when connecting fails, when
        /// the store returns null, or when an exception is caught after its alert. The finally
        /// disconnects every time.
        /// </summary>
        public async Task<List<InAppBillingPurchase>> WasItemPurchased(bool subscriptionPurchaseType)
        {
            List<InAppBillingPurchase> foundPurchases = new List<InAppBillingPurchase>();
            IInAppBilling billing = CrossInAppBilling.Current;
            ItemType typeToRestore;

            if (subscriptionPurchaseType)
            {
                typeToRestore = ItemType.Subscription;
            }
            else
            {
                typeToRestore = ItemType.InAppPurchase;
            }

            try
            {
                var connected = await billing.ConnectAsync(ItemType.InAppPurchase);
                if (!connected)
                {
                    //we are offline or can't connect, don't try to restore
                    await DisplayAlert("Connection Error", "Can not currently connect to the app store.", AppResources.OK);
                    return foundPurchases;
                }

                //check for previous purchases
                var purchases = await billing.GetPurchasesAsync(typeToRestore, new Verify());

                if (purchases != null)
                {
                    foreach (InAppBillingPurchase p in purchases)
                    {
                        foundPurchases.Add(p);
                    }
                }
                else
                {
                    //no purchases found
                    return foundPurchases;
                }

            }
            catch (InAppBillingPurchaseException purchaseEx)
            {
                await DisplayAlert(AppResources.Error_Message, this.InAppPurchaseErrorMessage(purchaseEx), AppResources.OK);
                return foundPurchases;
            }
            catch (Exception ex)
            {
                await DisplayAlert("Issue connecting", ex.Message, AppResources.OK);
                return foundPurchases;
            }
            finally
            {
                await billing.DisconnectAsync();
            }

            return foundPurchases;
        }

        /// <summary>
        /// Passed to PurchaseAsync and GetPurchasesAsync. It hands the signed data, signature and
        /// ids to StorePurchaseDetails with a store tag ("iTUNES" on iOS, "PLAY" on Android) and
        /// always reports the purchase as verified.
        /// </summary>
        public class Verify : IInAppBillingVerifyPurchase
        {
            public Task<bool> VerifyPurchase(string signedData, string signature, string productId = null, string transactionId = null)
            {
                var store = string.Empty;
                switch (Device.RuntimePlatform)
                {
                    case "iOS":
                        store = "iTUNES";
                        break;
                    case "Android":
                        store = "PLAY";
                        break;
                }
                App.ParseMethods.StorePurchaseDetails(signedData, signature, productId, transactionId, store);
                return Task.FromResult(true);
            }
        }
	}
}
