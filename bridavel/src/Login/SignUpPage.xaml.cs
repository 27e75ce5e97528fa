/*
 * Drives the email sign-up screen and the Google and Facebook sign-in requests started from it.
 * Email sign-up checks the form locally, then awaits App.ParseMethods.SignUpUserAsync directly.
 * Social sign-in only sends a MessagingCenter request and waits for a "loginresult" message, which
 * OnAppearing subscribes to and HandleLoginResult handles. The bPressed flag lets one action run
 * at a time, and a single shared progress dialog covers each wait.
 */
using System;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using bridavel.Extras;

using Acr.UserDialogs;
using Xamarin.Forms.PlatformConfiguration.AndroidSpecific;
using Xamarin.Forms.PlatformConfiguration;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Xamarin.Essentials;

namespace bridavel.Login
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class SignUpPage : GoogleSignInPage
	{
		/// <summary>
		/// Set while an action is running so extra taps are ignored; HandleLoginResult or the end
		/// of OnSignUpClicked clears it.
		/// </summary>
		bool bPressed;
		/// <summary>
		/// The one progress dialog; showPleaseWait replaces it and hidePleaseWait closes it.
		/// </summary>
		IProgressDialog dialog;

		public SignUpPage()
		{
			InitializeComponent();

			// Each entry's Next field points at the field after it; the last field gets null.
			usernameEntry.Next = usernameEntryRepeat;
			usernameEntryRepeat.Next = passwordEntry;
			passwordEntry.Next = passwordEntryRepeat;
			passwordEntryRepeat.Next = null;

			bPressed = false;
			dialog = null;

			App.mySignUpPage = this;

			if (Device.RuntimePlatform == Device.iOS)
			{
				// On iOS the top safe-area inset goes to topStack and the other insets to the page
				// padding. A device with no top inset gets a fixed 20 instead.
				Thickness padding = DependencyService.Get<IHelperClasses>().SafeArea();
				if (padding.Top > 0)
				{
					topStack.Padding = new Thickness(0, padding.Top, 0, 0);
					padding.Top = 0;
					this.Padding = padding;
				}
				else
				{
					topStack.Padding = new Thickness(0, 20, 0, 0);
				}
			}
		}

		public int StartupStyle { get; set; }

		public async void OnButtonCancelClicked(object sender, EventArgs args)
		{
			// Drops the result handler so a late social result can't act on a page that has been
			// closed.
			MessagingCenter.Unsubscribe<SignUpPage, string>(this, "loginresult");

			await Navigation.PopModalAsync();
		}

		async void OnPrivacyClicked(object sender, EventArgs e)
		{
			await Navigation.PushModalAsync(new BrowserPage(AppResources.Privacy, "https://zennovex.example/privacy/"), true);
		}

		void OnGoogleSignIn(object sender, EventArgs e)
		{
			// Sets the flag before sending the request; only HandleLoginResult clears it again.
			if (bPressed)
				return;
			bPressed = true;

			showPleaseWait();
			MessagingCenter.Send<SignUpPage>(this, "GoogleSignInRequest");
		}

		void OnFacebookSignIn(object sender, EventArgs e)
		{
			if (bPressed)
				return;
			bPressed = true;

			showPleaseWait();
			MessagingCenter.Send<SignUpPage>(this, "FacebookSignInRequest");
		}


		async void OnSignUpClicked(object sender, EventArgs e)
		{
			// Checks that fail return before bPressed is set, so the user can correct the form and
			// try again.
			if (bPressed)
				return;

			try
			{
				string email = usernameEntry.Text;
				string emailRepeat = usernameEntryRepeat.Text;
				// If Text is null, CompareTo throws, and the catch shows this as a mismatch.
				if (email.CompareTo(emailRepeat) != 0)
				{
					await DisplayAlert("Sorry", "Your email addresses do not match", AppResources.OK);
					return;
				}
			}
			catch (Exception)
			{
				await DisplayAlert("Sorry", "Your email addresses do not match", AppResources.OK);
				return;
			}


			if (!IsValidEmail(usernameEntry.Text))
			{
				await DisplayAlert("Sorry", "Please enter a valid email address", AppResources.OK);
				return;
			}


			try
			{
				string password = passwordEntry.Text;
				string passwordRepeat = passwordEntryRepeat.Text;
				// An empty password field throws here and is reported as a mismatch. So
				// passwordEntry.Text is non-null by the length check below.
				if (password.CompareTo(passwordRepeat) != 0)
				{
					await DisplayAlert("Sorry", "Your passwords do not match", AppResources.OK);
					return;
				}
			}
			catch (Exception)
			{
				await DisplayAlert("Sorry", "Your passwords do not match", AppResources.OK);
				return;
			}


			if (passwordEntry.Text.Length < 6)
			{
				await DisplayAlert("Sorry", "Passwords must be at least six characters long", AppResources.OK);
				return;
			}
			bPressed = true;

			User newuser = new User() 
			{
				Username = usernameEntry.Text,
				Password = passwordEntry.Text,
				Email = usernameEntry.Text,
				emailSubscribed = emailSubscribed.IsToggled,
				purchasedBurbleProduct = false,
				purchasedLeanProduct = false,
				subscriptionDate = string.Empty
			};

			showPleaseWait();
			// A null result means success; any other string is the error shown in messageLabel.
			string  result = await App.ParseMethods.SignUpUserAsync(newuser);
			await Task.Delay(100);
			hidePleaseWait();

			if (result == null)
			{
				CookSettings.UserId = App.ParseMethods.getParseUserID();
				TodoItemManager.bSyncEverything = true;

				await DisplayAlert(AppResources.Success, "You are now signed up to the app, we hope you enjoy it !", AppResources.OK);

				await Task.Delay(100);
				await Navigation.PopModalAsync();
			}
			else
			{
				messageLabel.Text = "Sign up failed : " + result;
			}

			bPressed = false;
		}



		/// <summary>
		/// A null resultString means success. It records the user id, sets a full sync,
		/// unsubscribes and closes the page. Otherwise it shows the error and leaves the page open.
		/// </summary>
		async Task HandleLoginResult(string resultString)
		{
			if (resultString == null)
			{
				CookSettings.UserId = App.ParseMethods.getParseUserID();
				TodoItemManager.bSyncEverything = true;

				hidePleaseWait();

				MessagingCenter.Unsubscribe<SignUpPage, string>(this, "loginresult");

				// A subscription is checked first. For example, HasUserPurchasedBurble true and
				// HasUserPurchasedLean false gives the single-pack message, and both false falls
				// through to the sign-up greeting.
				if (App.ParseMethods.doesUserHaveSubscription())
				{
					await DisplayAlert(AppResources.Success, "You are now logged in and currently have a valid subscription.\n All your old data will shortly synchronize in the app", AppResources.OK);
				}
				else if (App.ParseMethods.HasUserPurchasedBurble() && !App.ParseMethods.HasUserPurchasedLean())
				{
					await DisplayAlert(AppResources.Success, "You are now logged in and we have restored your access to the telririo recipe pack. \nAll your old data will shortly synchronize in the app", AppResources.OK);
				}
				else if (App.ParseMethods.HasUserPurchasedBurble() && App.ParseMethods.HasUserPurchasedLean())
				{
					await DisplayAlert(AppResources.Success, "You are now logged in and we have restored your access to the telririo recipe & lean recipe packs. \nAll your old data will shortly synchronize in the app", AppResources.OK);
				}
				else if (!App.ParseMethods.HasUserPurchasedBurble() && App.ParseMethods.HasUserPurchasedLean())
				{
					await DisplayAlert(AppResources.Success, "You are now logged in and we have restored your access to the lean recipe pack. \nAll your old data will shortly synchronize in the app", AppResources.OK);
				}
				else
				{
					await DisplayAlert(AppResources.Success, "You are now signed up to the app, we hope you enjoy it !", AppResources.OK);
				}

				await Navigation.PopModalAsync();
			}
			else
			{
				messageLabel.Text = "Login failed : " + resultString;
				hidePleaseWait();
			}

			bPressed = false;
		}


		protected override void OnAppearing()
		{
			// Unsubscribing first stops a page that appears again from getting two handlers and
			// running each result twice.
			MessagingCenter.Unsubscribe<SignUpPage, string>(this, "loginresult");
			MessagingCenter.Subscribe<SignUpPage, string>(this, "loginresult", 
				async (sender, values) => 
				{
					showPleaseWait();
					await HandleLoginResult(values);
				}
			);

			// StartupStyle is reset to 0, so an auto-start runs on one appearance only.
			// SignUpAsAnonymousUser just opens the privacy page.
			if (StartupStyle == SignInStyle.Google)
			{
				OnGoogleSignIn(null, null);
				StartupStyle = 0;
			}
			else if (StartupStyle == SignInStyle.Facebook)
			{
				StartupStyle = 0;
				OnFacebookSignIn(null, null);
			}
			else if (StartupStyle == SignInStyle.SignUpAsAnonymousUser)
			{
				StartupStyle = 0;
				OnPrivacyClicked(null, null);
			}
		}

		private void showPleaseWait()
		{
			var config = new ProgressDialogConfig()
				.SetTitle(AppResources.Please_Wait)
				.SetIsDeterministic(false)
				.SetMaskType(MaskType.Black)
				.SetCancel(null, hidePleaseWait);

			// Closes any open dialog before dialog is replaced, so none is left on screen.
			hidePleaseWait();

			dialog = UserDialogs.Instance.Progress(config);
			dialog.Show();
		}

		private void hidePleaseWait()
		{
			// Null on first use, before any dialog has been made.
			if (dialog != null && dialog.IsShowing)
			{
				dialog.Hide();
			}
		}

		public bool IsValidEmail(string email)
		{
			try
			{
				string pattern = @"^([\w\.\-]+)@([\w\-]+)((\.(\w){2,})+)$";

				var match = Regex.Match(email, pattern);
				if (match.Success)
					return true;
				else
					return false;
			}
			catch
			{
				// A null email throws in Regex.Match and is reported here as invalid.
				return false;
			}
		}

	}


}
