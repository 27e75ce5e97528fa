/*
 * Lets a user change their account email: they type the new address twice, the two entries must
 * match and pass a format check, and then App.ParseMethods.ChangeEmailAddress is awaited while a
 * progress dialog covers the page. A null reply means success, so a confirmation alert shows and
 * the modal page closes; any other reply is shown in messageLabel. _bPressed blocks further taps
 * while a request is in flight, and _dialog holds the one progress dialog that ShowPleaseWait and
 * HidePleaseWait share.
 */
using System;
using System.Threading.Tasks;
using System.Text.RegularExpressions;

using Acr.UserDialogs;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using FFImageLoading.Work;

namespace bridavel.Login
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ChangeEmail : ContentPage
    {

        private bool _bPressed;
        IProgressDialog _dialog;

        public ChangeEmail()
        {
            InitializeComponent();

            _bPressed = false;

            // On iOS the top safe-area inset goes to topStack only, and the page keeps the left,
            // right and bottom insets as its Padding. With no top inset, a fixed 20-unit top
            // padding is used instead.
            if (Device.RuntimePlatform == Device.iOS)
            {
                Thickness safeArea = DependencyService.Get<IHelperClasses>().SafeArea();

                if (safeArea.Top > 0)
                {

                    topStack.Padding = new Thickness(0, safeArea.Top, 0, 0);

                    safeArea.Top = 0;
                    Padding = safeArea;

                }
                else
                {
                    topStack.Padding = new Thickness(0, 20, 0, 0);

                }

            }
        }

        async void OnChangeEmailClicked(object sender, EventArgs e)
        {
            if (_bPressed)
            {
                return;
            }

            try
            {

                string email = ChangeEmailUsernameEntry.Text;
                string emailRepeat = ChangeEmailUsernameEntryRepeat.Text;

                // If either entry is empty, its Text can be null, so CompareTo throws or fails to
                // match; both cases end in the same "not match" alert.
                if (email.CompareTo(emailRepeat) != 0)
                {

                    await DisplayAlert(AppResources.Sorry, AppResources.Email_Not_Match, AppResources.OK);
                    return;
                }

            }
            catch (System.Exception)
            {
                await DisplayAlert(AppResources.Sorry, AppResources.Email_Not_Match, AppResources.OK);
                return;

            }

            if (!IsValidEmail(ChangeEmailUsernameEntry.Text))
            {
                await DisplayAlert(AppResources.Sorry, AppResources.Enter_Valid_Email, AppResources.OK);
                return;
            }

            // Set only after both checks pass, so a rejected entry leaves the button usable.
            _bPressed = true;

            ShowPleaseWait();

            string sMessage = await App.ParseMethods.ChangeEmailAddress(ChangeEmailUsernameEntry.Text);

            await Task.Delay(100);

            HidePleaseWait();

            // if all is ok
            if (sMessage == null)
            {
                await DisplayAlert(AppResources.Success, AppResources.Email_Address_Changed, AppResources.OK);
                await Task.Delay(100);
                await Navigation.PopModalAsync();

            }
            else
            {
                this.messageLabel.Text = "Changed email failed : " + sMessage;
            }

            _bPressed = false;
        }

        void ShowPleaseWait()
        {
            var config = new ProgressDialogConfig()
                           .SetTitle(AppResources.Please_Wait)
                           .SetIsDeterministic(false)
                           .SetMaskType(MaskType.Black)
                           .SetCancel(onCancel: HidePleaseWait);

            HidePleaseWait();

            _dialog = UserDialogs.Instance.Progress(config);
            _dialog.Show();
        }

        void HidePleaseWait()
        {
            if (_dialog != null && _dialog.IsShowing)
            {
                _dialog.Hide();

            }

        }

        public bool IsValidEmail(string email)
        {
            try
            {
                if (Regex.Match(email, @"^([\w\.\-]+)@([\w\-]+)((\.(\w){2,})+)$").Success == true)
                {
                    return true;
                }

                return false;

            }
            catch
            {
                return false;
            }
        }


        public async void OnButtonCancelClicked(object sender, EventArgs args)
        {
            await Navigation.PopModalAsync();
        }
    }
}
