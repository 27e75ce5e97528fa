/*
 * Shows a sign-in choice popup; each sign-in handler opens ParseLoginPage modally, preset to
 * email/password, Google or Facebook, then closes every open popup, while cancel only closes them.
 * The close image starts hidden, small and tilted on each appearance and springs into place after
 * the popup's own entry animation ends.
 */
using System;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;
using Rg.Plugins.Popup.Animations;

namespace bridavel.Login
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class LoginPopUp : PopupPage
    {
        public LoginPopUp()
        {
			InitializeComponent();
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            // The start state is reset on every appearance so the entry animation replays each
            // time the popup is shown.
            CloseImage.Rotation = 30;
            CloseImage.Scale = 0.3;
            CloseImage.Opacity = 0;
        }

        public async void OnLoginClicked(object sender, EventArgs args)
        {
            await Navigation.PushModalAsync(new ParseLoginPage{ StartupStyle = ParseLoginPage.StartupStates.EmailPassword });
            // Popups are removed only after the modal push completes.
            await PopupNavigation.Instance.PopAllAsync();
        }

        public async void OnGoogleSignIn(object sender, EventArgs args)
        {
            await Navigation.PushModalAsync(new ParseLoginPage { StartupStyle = ParseLoginPage.StartupStates.GoogleSignIn });
            await PopupNavigation.Instance.PopAllAsync();
        }

        public async void OnFacebookSignIn(object sender, EventArgs args)
        {
            await Navigation.PushModalAsync(new ParseLoginPage { StartupStyle = ParseLoginPage.StartupStates.FacebookSignIn });
            await PopupNavigation.Instance.PopAllAsync();
        }

        public async void OnButtonCancelClicked(object sender, EventArgs args)
        {
            await PopupNavigation.Instance.PopAllAsync();
        }

        protected override async Task OnAppearingAnimationEndAsync()
        {
            // All three run together over 250 ms, taking rotation 30 to 0, scale 0.3 to 1 and
            // opacity 0 to 1.
            await Task.WhenAll(
                CloseImage.FadeTo(1, length: 250),
                CloseImage.ScaleTo(1, length: 250, easing: Easing.SpringOut),
                CloseImage.RotateTo(0, length: 250)
            );
        }

        protected override bool OnBackButtonPressed()
        {
            return false;
        }

        protected override bool OnBackgroundClicked()
        {
            // Returning false keeps the popup open when the area behind it is tapped.
            return false;
        }

    }
}
