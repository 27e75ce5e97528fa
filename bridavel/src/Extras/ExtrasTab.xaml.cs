/*
 * Shows a list of extra options with an optional banner advert, and acts on whichever entry the
 * user picks. The constructor and each appearance build the list from ExtrasDataSource.GetList()
 * and add or remove the banner according to App.ParseMethods.showAdverts(). When the page appears
 * and no user is logged in, a login modal is pushed instead, unless App.bShowingLogin is set. A
 * selected entry opens its Url in a BrowserPage if it has one; otherwise its Id picks a social
 * link, the review prompt, an about alert, logout, help, account or premium page.
 */
using System;
using Xamarin.Forms;
using CarouselView.FormsPlugin.Abstractions;

namespace bridavel.Extras
{
    public partial class ExtrasTab : ContentPage
    {

		/// <summary>
		/// Null whenever no banner is in advertStack, so MakeAdvert can tell whether one must be
		/// added or removed.
		/// </summary>
		private AdMobBannerView _advertView;
		private Boolean bPreviousLogin;

		public ExtrasTab()
        {
            InitializeComponent();
			_advertView = null;

			ExtraTabListView.ItemsSource = ExtrasDataSource.GetList();

			MakeAdvert();

		}

		/// <summary>
		/// Can be called repeatedly: it adds at most one banner (60 high, padded 5 above and below)
		/// and, when adverts are off, removes it and resets the field so a later call can add it
		/// again.
		/// </summary>
		private void MakeAdvert() {

			if (App.ParseMethods.showAdverts()) {
				
				// advert view
				if (_advertView == null) {
					_advertView = new AdMobBannerView
					{
						HeightRequest = 60
					};

					_advertView.Padding = new Thickness(0, 5, 0, 5);

					advertStack.Children.Add(_advertView);
				}
			}
			else {
				if (_advertView != null) advertStack.Children.Remove(_advertView);
				_advertView = null;
			}


		}

		protected override async void OnAppearing()
		{
			base.OnAppearing();

			// Rechecks subscription, advert and list on every appearance, so changes made on other
			// pages show up when returning to this tab.
			if (App.ParseMethods.IsUserLoggedIn())
			{
				if (App.ParseMethods.doesUserHaveSubscription())
				{
					this.SubscriptionDateLabel.Text = AppResources.Currently_Subscribed;
					this.SubscriptionDateLabel.IsVisible = true;
				}
				else
				{
					this.SubscriptionDateLabel.IsVisible = false;
				}

				MakeAdvert();

				ExtraTabListView.ItemsSource = ExtrasDataSource.GetList();

			}
			else {
				// and show login screen
				if (!App.bShowingLogin) {
					await Navigation.PushModalAsync(new LoginToAppModal());
				}
			}
	
		}




		async void OnListItemSelected(object sender, SelectedItemChangedEventArgs e)
		{

			// Clearing SelectedItem below raises this handler again with a null item, which ends
			// here.
			if (e.SelectedItem == null)
			{
				return;
			}

			// have to do this for no highlight
			((ListView)sender).SelectedItem = null;

			var listentry = e.SelectedItem as ExtrasDataSource;
			if (listentry == null)
			{
				return;
			}

			// clicked on a web link?
			if (listentry.Url != null) {
				await Navigation.PushModalAsync(new BrowserPage(listentry.Name, listentry.Url),true);
			}
			else if (listentry.Id == 5)
			{
				// instagram
				
				var info = DependencyService.Get<IInfoService>();

				info.OpenInstagram();

			}
			else if (listentry.Id == 44)
			{
				// facebook

				var info = DependencyService.Get<IInfoService>();

				info.OpenFaceBook();

			}
			else if (listentry.Id == 6)
			{
				// review app

				var rev = new bridavel.Helpers.ReviewApp();

				await rev.LinkToReview(this, true);

			}
			


			
			else if (listentry.Id == 10)
			{
				var info = DependencyService.Get<IInfoService>();

				var versionName = info.AppVersionName;
				var versionCode = info.AppVersionCode;

				var yourVersionIs = AppResources.About_1 + versionName + AppResources.About_2 + versionCode + AppResources.About_3;

				// Appends the user ID to the localized version text.
				yourVersionIs += "\nUser ID: " + App.ParseMethods.getParseUserID();

				App.ParseMethods.resetTicker();


				await DisplayAlert(AppResources.About, yourVersionIs, AppResources.OK);
			}
			
			else if (listentry.Id == 11)
			{


				// Only a logged-in, non-anonymous user is asked to confirm; anyone else is logged
				// out straight away without a prompt.
				if (App.ParseMethods.IsUserLoggedIn() && !App.ParseMethods.IsUserAnon())
				{

					var answer = await DisplayAlert(AppResources.Are_You_Sure, AppResources.Do_You_Want_Logout, AppResources.OK, AppResources.Cancel);

					if (answer)
					{

						// clear favs
						App.ResetFavs();

						// log out
						await App.ParseMethods.LogoutAsync();

						await Navigation.PushModalAsync(new LoginToAppModal());

						// and reset settings
						CookSettings.AppSettings.Clear();

						// Waits half a second before rebuilding the list, which is then read after
						// the logout has completed.
						await System.Threading.Tasks.Task.Delay(500);

						// update settings menu when logged in, always refresh
						ExtraTabListView.ItemsSource = ExtrasDataSource.GetList();

					}
					else
					{
						await DisplayAlert(AppResources.Cancelled, AppResources.Remain_LoggedIn, AppResources.OK);
					}
				}

				else {

					App.ResetFavs();
					await App.ParseMethods.LogoutAsync();
					await Navigation.PushModalAsync(new LoginToAppModal());

					CookSettings.AppSettings.Clear();

					await System.Threading.Tasks.Task.Delay(500);

					// update settings menu when logged in, always refresh
					ExtraTabListView.ItemsSource = ExtrasDataSource.GetList();
				}


			}

			else if (listentry.Id == 45)
			{
				// whats new again

				var whatsnew = new bridavel.LaunchHelp.WhatsNew();
				await Navigation.PushModalAsync(whatsnew);
			}

			else if (listentry.Id == 29)
			{
				// app help

				var helppage = new bridavel.LaunchHelp.FrontPage();
				await Navigation.PushModalAsync(helppage);

			}

			else if (listentry.Id == 34)
			{
				// manage user account
				var new_page = new ManageUserFrontPage();
				await Navigation.PushModalAsync(new_page);
			}

			else if (listentry.Id == 1)
			{
				// upgrade to premium
				await Navigation.PushAsync(new bridavel.Premium.PurchasePremium());
			}


		}
	}
}
