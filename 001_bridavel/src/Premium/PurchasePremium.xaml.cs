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

	[XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PurchasePremium : ContentPage
    {
        
		bool bCanPurchase;
		bool bPressed;
		bool bIsBillingConnected;
		bool bDiscountCodeAppliedNormal;
		bool bDiscountCodeAppliedFull;
		IProgressDialog dialog;
		readonly string manageSubscriptionsURL;
		readonly int OFFSET_TELRIRIO;
		readonly int OFFSET_ONE_MONTH_FULL = 1;
		readonly int OFFSET_SIX_MONTH = 3;
		readonly int OFFSET_THREE_MONTH = 2;
		readonly int OFFSET_TWELVE_MONTH_FULL = 4;
		readonly int OFFSET_LEANPACK = 5;
		readonly int OFFSET_ONE_MONTH_REDUCED = 6;
		readonly int OFFSET_TWELVE_MONTH_REDUCED = 7;
		readonly int OFFSET_ONE_MONTH_REDUCED_SUPER = 8;
		readonly int OFFSET_TWELVE_MONTH_REDUCED_SUPER = 9;
		readonly string[] productIds;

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

		public async void OnDiscountCodePressed(object sender, EventArgs args)
		{
			if (bPressed) return;
			bPressed = true;
			bDiscountCodeAppliedNormal = false;
			bDiscountCodeAppliedFull = false;

			if (discountCode.Text == null || discountCode.Text.Length < 1)
			{
				await DisplayAlert(AppResources.Error_Message, "Please enter a discount code", AppResources.OK);
			}
			else
			{
				int result = 0;
				var client = new HttpClient();
				var uri = new Uri(string.Format("{0}/discount/discountcode.php", System.Environment.GetEnvironmentVariable("BRIDAVEL_SHOP_URL") ?? "https://www.recipes-shop.example"));
				HttpResponseMessage response = null;
				var discount =
					new Dictionary<string, string>
				{
					{ "code", discountCode.Text }
				};

				var encodedContent = new FormUrlEncodedContent(discount);
				showPleaseWait("Checking Code");
				await Task.Delay(1000);
				response = await client.PostAsync(uri, encodedContent);
				hidePleaseWait();

				if (response.IsSuccessStatusCode)
				{
					var content = await response.Content.ReadAsStringAsync();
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

			GetAppStoreInfo();
			bPressed = false;
		}

		protected override void OnAppearing()
		{
			base.OnAppearing();
			GetAppStoreInfo();
		}

		void GetAppStoreInfo()
		{
			bCanPurchase = false;
			MainThread.BeginInvokeOnMainThread(async () =>
			{
				showPleaseWait("Getting latest info from the App Store");
				bIsBillingConnected = await ConnectBilling();
				if (bIsBillingConnected == false)
				{
					await Task.Delay(3000);
					hidePleaseWait();
					await DisplayAlert(AppResources.Error_Message, "Unable To Connect To Billing Service", AppResources.OK);
				}
				else
				{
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
					purchase = await billing.PurchaseAsync(productId, ItemType.InAppPurchase, payload, new Verify());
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

		async Task getPrices()
		{
			var billing = CrossInAppBilling.Current;
			var connected = await billing.ConnectAsync();
			if (!connected)
			{
				//we are offline or can't connect, don't try to purchase
				await DisplayAlert("Connection Error", "Can not currently connect to the app store.", AppResources.OK);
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

		public async void OnPurchaseSubscriptionOneButton(object sender, EventArgs args)
		{
			if (bDiscountCodeAppliedNormal)
				await purchaseSubscription(productIds[OFFSET_ONE_MONTH_REDUCED], 1);
			else if (bDiscountCodeAppliedFull)
				await purchaseSubscription(productIds[OFFSET_ONE_MONTH_REDUCED_SUPER], 1);
			else
				await purchaseSubscription(productIds[OFFSET_ONE_MONTH_FULL], 1);
		}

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

		public async void OnPurchaseSubscriptionThreeButton(object sender, EventArgs args)
		{
			await purchaseSubscription(productIds[OFFSET_THREE_MONTH], 3);
		}

		public async void OnPurchaseSubscriptionSixButton(object sender, EventArgs args)
		{
			await purchaseSubscription(productIds[OFFSET_SIX_MONTH], 6);
		}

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
				if (bDiscountCodeAppliedFull || bDiscountCodeAppliedNormal)
					App.ParseMethods.saveDiscountCode(discountCode.Text.ToUpper());
				App.JustPurchased = true;
				await Navigation.PopToRootAsync();
			}
			else
			{
				await DisplayAlert("Failed", "Sorry your purchase failed, please try again.", AppResources.OK);
			}
		}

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

		public void OnManageSubsButton(object sender, EventArgs args)
		{
			Device.OpenUri(new Uri(manageSubscriptionsURL));
		}

		DateTime GetSubEndDate(int months, DateTime purchaseTime, DateTime currentTime)
		{
			purchaseTime = purchaseTime.AddMonths(months);
			if (purchaseTime > currentTime)
				return purchaseTime;

			return currentTime;
		}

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
			subEndDate = subEndDate.AddDays(-1);

			while (!bDone)
			{
				var purchases = await WasItemPurchased(typeOfRestore);
				if (purchases.Count > 0)
				{
					// check we have a purchase
					foreach (var purchase in purchases)
					{
						bool	bFoundPurchasedItem = false;
						string	purchaseIdx = string.Empty;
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

				var restoresList = string.Join(", ", whatrestores.ToArray());
				await DisplayAlert("Restored", "Restored purchases for : " + restoresList, AppResources.OK);
				App.JustPurchased = true;
			}
		}
	}
}
