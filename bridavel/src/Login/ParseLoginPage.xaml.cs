/*
 * Runs the sign-in screen: email/password login, a forgot-password request, and Google or Facebook
 * sign-in, which this page only requests by sending MessagingCenter messages. Results come back
 * either from App.ParseMethods.LoginUserAsync or as a "loginresult" message subscribed in
 * OnAppearing, and both paths go through HandleLoginResult, where null means success. The bPressed
 * flag and the shared progress dialog tie the flows together: each sign-in start sets the flag and
 * shows the dialog, and HandleLoginResult hides the dialog and clears the flag. StartupStyle lets
 * the page start a social sign-in by itself when it appears.
 */
using Acr.UserDialogs;
using System;
using System.Text.RegularExpressions;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace bridavel.Login
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class ParseLoginPage : GoogleSignInPage
    {
        #region Variables 

        /// <summary>
        /// In-progress flag, set by each of the three sign-in starters and checked to ignore
        /// further taps. Only the end of HandleLoginResult clears it.
        /// </summary>
        bool bPressed = false;
        /// <summary>
        /// The single progress dialog this page owns. showPleaseWait replaces it and hidePleaseWait
        /// hides it.
        /// </summary>
        private IProgressDialog dialog = null;

        #endregion 

        #region Constructor

        public ParseLoginPage()
		{
			InitializeComponent ();

            usernameEntry.Next = passwordEntry;
            bPressed = false;
            dialog = null;

            // Publishes this instance through a static field on App.
            App.myLoginPage = this;

            // On iOS the top safe-area inset moves into topStack's padding and the remaining
            // insets become page padding. For example, a top inset of 44 gives topStack top
            // padding 44 and page top padding 0. With no reported top inset, a fixed top padding
            // of 20 is used instead.
            if (Device.RuntimePlatform == Device.iOS)
            {
                IHelperClasses helper = DependencyService.Get<IHelperClasses>();
                Thickness safe = helper.SafeArea();
                if (safe.Top > 0)
                {
                    topStack.Padding = new Thickness(0, safe.Top, 0, 0);
                    safe.Top = 0;
                    this.Padding = safe;
                }
                else
                {
                    topStack.Padding = new Thickness(0, 20, 0, 0);
                }
            }
        }

        #endregion


        #region Cancellation to login

        public async void OnButtonCancelClicked(object sender, EventArgs args)
        {
            // Drops the result subscription before closing, so a late "loginresult" no longer runs
            // HandleLoginResult on this page.
            MessagingCenter.Unsubscribe<ParseLoginPage, string>(this, "loginresult");
            await Navigation.PopModalAsync();
        }

        #endregion

        public int StartupStyle { get; set; }

        /// <summary>
        /// Values for StartupStyle, which OnAppearing reads and then resets.
        /// </summary>
        public static class StartupStates
        {
            public const int EmailPassword = 0;
            public const int GoogleSignIn = 1;
            public const int FacebookSignIn = 2;
        }

        #region Google logins

        void OnGoogleSignIn(object sender, EventArgs e)
        {
            if (bPressed == true)
            {
                return;
            }

            bPressed = true;

            showPleaseWait();

            // Only sends the request. The outcome arrives later as a "loginresult" message whose
            // value HandleLoginResult reads.
            MessagingCenter.Send<ParseLoginPage>(this, "GoogleSignInRequest");

        }

        void OnFacebookSignIn(object sender, EventArgs e)
        {
            if (bPressed == true)
            {
                return;
            }

            bPressed = true;

            showPleaseWait();

            MessagingCenter.Send<ParseLoginPage>(this, "FacebookSignInRequest");
        }

        #endregion


        #region Other Button events

        async void OnForgotClicked(object sender, EventArgs e)
        {
            // Shows whatever string App.ParseMethods returns for the reset request, success or
            // not.
            if (IsValidEmail(this.usernameEntry.Text))
            {
                string resultString = await App.ParseMethods.ForgotPassword(this.usernameEntry.Text);
                this.messageLabel.Text = resultString;
                
            }
            else
            {
                await DisplayAlert(AppResources.Sorry, AppResources.Enter_Valid_Email, AppResources.OK);
                this.messageLabel.Text = AppResources.Enter_Valid_Email;
            }
        }

        public bool IsValidEmail(string email)
        {
            try
            {
                Regex regex = new Regex(@"^([\w\.\-]+)@([\w\-]+)((\.(\w){2,})+)$");
                Match match = regex.Match(email);
                if (match.Success)
                    return true;
                else
                    return false;
            }
            catch
            {
                // A null email makes Regex.Match throw, which lands here, so null counts as
                // invalid.
                return false;
            }
        }


        async void OnLoginClicked(object sender, EventArgs e)
        {

        

            if (bPressed == true)
            {
                return;
            }

            if (IsValidEmail(this.usernameEntry.Text) == false)
            {
                await DisplayAlert(AppResources.Sorry, AppResources.Enter_Valid_Email, AppResources.OK);
                return;
            }
            try
            {
                // Null password text throws here and is caught below, so an empty field gets the
                // same too-short alert as a password under 6 characters.
                if (this.passwordEntry.Text.Length < 6)
                {
                    await DisplayAlert(AppResources.Sorry, AppResources.Password_To_Short, AppResources.OK);
                    return;
                }

            }
            catch (Exception)
            {
                await DisplayAlert(AppResources.Sorry, AppResources.Password_To_Short, AppResources.OK);
                return;
            }


            User user = new User
            {
                Username = this.usernameEntry.Text,
                Email = this.usernameEntry.Text,
                Password = this.passwordEntry.Text
            };

            // Set only after validation passes, so a rejected entry leaves the buttons usable.
            bPressed = true;

            showPleaseWait();

            string resultString = await App.ParseMethods.LoginUserAsync(user);

            await HandleLoginResult(resultString);

        }

        /// <summary>
        /// A null resultString means success, and any other value is shown as the failure reason.
        /// </summary>
        private async System.Threading.Tasks.Task HandleLoginResult(string resultString)
        {
            if (resultString == null)
            {
                bridavel.Extras.CookSettings.UserId = App.ParseMethods.getParseUserID();
                TodoItemManager.bSyncEverything = true;

                hidePleaseWait();

                // Stops listening so no second result is handled after a successful login.
                MessagingCenter.Unsubscribe<ParseLoginPage, string>(this, "loginresult");

                // The subscription check comes first, so a subscriber never sees a pack message.
                // The pack messages then cover the three combinations of the two purchase checks.
                if (App.ParseMethods.doesUserHaveSubscription() == true)
                {
                    await DisplayAlert(AppResources.Success, "You are now logged in and currently have a valid subscription.\n All your old data will shortly synchronize in the app",AppResources.OK);
                }
                else if ((App.ParseMethods.HasUserPurchasedBurble() == true) && (App.ParseMethods.HasUserPurchasedLean() == false))
                {
                    await DisplayAlert(AppResources.Success, "You are now logged in and we have restored your access to the telririo recipe pack. \nAll your old data will shortly synchronize in the app", AppResources.OK);
                }
                else if ((App.ParseMethods.HasUserPurchasedBurble() == true) && (App.ParseMethods.HasUserPurchasedLean() == true))
                {
                    await DisplayAlert(AppResources.Success, "You are now logged in and we have restored your access to the telririo recipe & lean recipe packs. \nAll your old data will shortly synchronize in the app", AppResources.OK);
                }
                else if ((App.ParseMethods.HasUserPurchasedBurble() == false) && (App.ParseMethods.HasUserPurchasedLean() == true))
                {
                    await DisplayAlert(AppResources.Success, "You are now logged in and we have restored your access to the lean recipe pack. \nAll your old data will shortly synchronize in the app", AppResources.OK);
                }
                else
                {
                    await DisplayAlert(AppResources.Success, "You are now logged in, all your old data will shortly synchronize in the app.", AppResources.OK);
                }

                await Navigation.PopModalAsync();



            }
            else
            {
                this.messageLabel.Text = "Login failed : " + resultString;
                hidePleaseWait();
            }

            // Reached on both success and failure, so every finished attempt re-enables sign-in.
            bPressed = false;
        }

        #endregion

        #region Dialogs
        void showPleaseWait()
        {

            var config = new ProgressDialogConfig()
                        .SetTitle(AppResources.Please_Wait)
                        .SetIsDeterministic(false)
                        .SetMaskType(MaskType.Black)
                        .SetCancel(null, hidePleaseWait);

            // Closes any earlier dialog before creating a new one, so at most one is on screen.
            // Cancelling the dialog also just hides it.
            hidePleaseWait();

            this.dialog = UserDialogs.Instance.Progress(config);
            this.dialog.Show();

        }

        protected override void OnAppearing()
        {
            // Unsubscribing before subscribing keeps repeated appearances from registering
            // duplicate handlers.
            MessagingCenter.Unsubscribe<ParseLoginPage, string>(this, "loginresult");
            MessagingCenter.Subscribe<ParseLoginPage, string>(this, "loginresult", async (sender, values) => {

                // Shows the wait dialog again, because HandleLoginResult hides it on both
                // branches.
                showPleaseWait();

                await HandleLoginResult(values);

            });

            // Resets StartupStyle to 0 (EmailPassword) before starting, so later appearances, such
            // as after an alert, don't restart the social sign-in.
            if (StartupStyle == StartupStates.GoogleSignIn)
            {
                StartupStyle = 0;
                OnGoogleSignIn(null, null);
            }
            else if (StartupStyle == StartupStates.FacebookSignIn)
            {
                StartupStyle = 0;
                OnFacebookSignIn(null, null);
            }

        }

        protected override void OnDisappearing()
        {
        }

        void hidePleaseWait()
        {
            // Does nothing when no dialog was ever created or it is already hidden.
            if (this.dialog != null)
            {
                if (this.dialog.IsShowing == true)
                {
                    this.dialog.Hide();
                }
            }
        }

        #endregion


    }
}
