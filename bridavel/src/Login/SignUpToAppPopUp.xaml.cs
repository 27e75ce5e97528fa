/*
 * Shows a popup of sign-up choices. Each choice opens a modal SignUpPage set to a matching
 * StartupStyle, then clears the popup stack, while cancel only clears it. The close image is
 * hidden in OnAppearing and animated into place once the popup's own appearing animation ends.
 */
using System;
using System.Threading.Tasks;
using Rg.Plugins.Popup.Extensions;
using Rg.Plugins.Popup.Animations;
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Enums;
using Rg.Plugins.Popup.Services;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace bridavel.Login
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SignUpToAppPopUp : PopupPage
    {
        public SignUpToAppPopUp()
        {
            InitializeComponent();
        }
        //Initialize CloseImage image with dummy animation
        protected override void OnAppearing()
        {
            base.OnAppearing();

            //Dummy animation of image
            CloseImage.Rotation = 30;
            // These starting values are reversed in OnAppearingAnimationEndAsync: scale 0.3
            // springs to 1 over 250 ms, opacity 0 fades to 1 and the 30-degree tilt rotates back
            // to 0.
            CloseImage.Scale = .3;
            CloseImage.Opacity = 0;
        }

        // Actions

        //Onclick popup loginbutton close method
        public async void OnLoginClicked(object sender, EventArgs args)
        {
            // The sign-up page is pushed first and only then is the popup stack emptied, so every
            // open popup closes once the modal is in place.
            await Navigation.PushModalAsync(new SignUpPage { StartupStyle = SignInStyle.Email });
            await PopupNavigation.Instance.PopAllAsync();
        }

        public async void OnGoogleSignIn(object sender, EventArgs args)
        {
            // Same push-then-close order as the email option, with Google as the start style.
            await Navigation.PushModalAsync(new SignUpPage { StartupStyle = SignInStyle.Google });
            await PopupNavigation.Instance.PopAllAsync();
        }

        public async void OnFacebookSignIn(object sender, EventArgs args)
        {
            // Same order again, starting the sign-up page in the Facebook style.
            await Navigation.PushModalAsync(new SignUpPage { StartupStyle = SignInStyle.Facebook });
            await PopupNavigation.Instance.PopAllAsync();
        }

        public async void OnPrivacyClicked(object sender, EventArgs args)
        {
            // Opens the sign-up page in the anonymous-user style.
            await Navigation.PushModalAsync(new SignUpPage { StartupStyle = SignInStyle.SignUpAsAnonymousUser });
            await PopupNavigation.Instance.PopAllAsync();
        }

        //Onclick popup cancelbutton close method
        public async void OnButtonCancelClicked(object sender, EventArgs args)
        {
            // Closes every open popup, not only this one, and opens no sign-up page.
            await PopupNavigation.Instance.PopAllAsync();
        }

        // Event To Detect Popup Opening 

        protected override async Task OnAppearingAnimationEndAsync()
        {
            //Run image animation with fade to, scale to and rotate to methods.
            await Task.WhenAll(
                CloseImage.FadeTo(1),
                CloseImage.ScaleTo(1, 250, Easing.SpringOut),
                CloseImage.RotateTo(0));
        }

        // Invoked when the back button is pressed
        protected override bool OnBackButtonPressed()
        {
            return false;
        }

        // Invoked when background is clicked
        protected override bool OnBackgroundClicked()
        {
            return false;
        }
    }
}
