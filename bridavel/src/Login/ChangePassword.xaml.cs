/*
 * A modal page for setting a new password. It checks that both entries match and hold at least six
 * characters, then shows a progress dialog while App.ParseMethods.ChangePassword runs. A null
 * result closes the modal after a success alert, and any other result is shown in messageLabel.
 * The _bPressed flag ignores further taps while a request is in flight.
 */
using System;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Acr.UserDialogs;

namespace bridavel.Login
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ChangePassword : ContentPage
    {

        /// <summary>
        /// Set only after validation passes and cleared once the request ends, so taps during the
        /// awaited call return at once; a validation failure never sets it.
        /// </summary>
        private bool _bPressed;
        private IProgressDialog _dialog;

        public ChangePassword()
        {

            InitializeComponent();
            _bPressed = false;

            if (Device.RuntimePlatform == Device.iOS)
            {
                var safe = DependencyService.Get<IHelperClasses>().SafeArea();
                // With a nonzero top inset, topStack takes the inset as top padding and the page
                // takes the other three sides; otherwise topStack gets a fixed top padding of 20.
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
		
        async void OnChangePasswordClicked(object sender, EventArgs e)
        {

            if (_bPressed)
                return;

            // validations


            try
            {
                var password = ChangePasswordEntry.Text;
                var password2 = ChangePasswordEntryRepeat.Text;

                // A null first entry makes CompareTo throw, and the catch below reports that as a
                // mismatch too.
                if (password.CompareTo(password2) != 0)
                {
                    await DisplayAlert(AppResources.Sorry, AppResources.Password_Not_Match, AppResources.OK);
                    return;
                }
            }
            catch (Exception)
            {
                await DisplayAlert(AppResources.Sorry, AppResources.Password_Not_Match, AppResources.OK);
                return;

            }

            // Reached only once both entries match, so this length applies to both.
            if (ChangePasswordEntry.Text.Length < 6)
            {
                await DisplayAlert(AppResources.Sorry,
                    AppResources.Password_To_Short, AppResources.OK);
                return;
            }

            _bPressed = true;

            ShowPleaseWait();

            var result = await App.ParseMethods.ChangePassword(ChangePasswordEntry.Text);

            await Task.Delay(100);

            HidePleaseWait();

            // A null result means success; any other value is shown as error text after the
            // prefix.
            if (result == null)
            {
                await DisplayAlert(AppResources.Success, AppResources.Password_Changed, AppResources.OK);
                await Task.Delay(100);
                await Navigation.PopModalAsync();
            }
            else
            {
                messageLabel.Text = "Changed password failed : " + result;
            }

            _bPressed = false;
        }

        private void ShowPleaseWait()
        {
            var config = new ProgressDialogConfig()
            .SetTitle(AppResources.Please_Wait)
            .SetIsDeterministic(false)
            .SetMaskType(MaskType.Black)
            .SetCancel(null, () => HidePleaseWait());
            // Hides any dialog still showing before a new one is created, so at most one stays
            // visible.
            HidePleaseWait();
            _dialog = UserDialogs.Instance.Progress(config);
            _dialog.Show();
        }


        private void HidePleaseWait()
        {
            // Does nothing before the first ShowPleaseWait call or when the dialog is already
            // hidden.
            if (_dialog != null)
            {
                if (_dialog.IsShowing)
                {
                    _dialog.Hide();
                }
            }
        }

        public async void OnButtonCancelClicked(object sender, EventArgs args)
        {
            await Navigation.PopModalAsync();
        }
    }
}
