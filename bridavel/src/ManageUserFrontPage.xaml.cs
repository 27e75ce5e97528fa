/*
 * Account settings page that opens modal pages for changing email or password, shows the saved
 * email-subscription state in a toggle, and saves that toggle before closing itself.
 */
using System;
using Xamarin.Forms;

namespace bridavel
{
    public partial class ManageUserFrontPage : ContentPage
    {
        public ManageUserFrontPage()
        {
            InitializeComponent();

            if (Device.RuntimePlatform == Device.iOS)
            {
                Thickness safeArea = DependencyService.Get<IHelperClasses>().SafeArea();

                if (safeArea.Top > 0)
                {
                    topStack.Padding = new Thickness(0, safeArea.Top, 0, 0);
                    // Zero the top inset, since topStack already carries it, so the page padding
                    // keeps only the other sides.
                    safeArea.Top = 0;
                    Padding = safeArea;
                }
                else
                {
                    // No inset was reported, so a fixed 20 units clears the status bar.
                    topStack.Padding = new Thickness(0, 20, 0, 0);
                }
            }
           
            //
            // Set values based on persisted data
            //
            emailSubscribed.IsToggled = App.ParseMethods.UserEmailSubscribedState();
        }

        async void OnChangeEmailClicked(object sender, EventArgs e)
        {
            await Navigation.PushModalAsync(new bridavel.Login.ChangeEmail());
        }
        async void OnChangePasswordClicked(object sender, EventArgs e)
        {
            await Navigation.PushModalAsync(new bridavel.Login.ChangePassword());
        }
        public async void OnButtonCancelClicked(object sender, EventArgs args)
        {
           
            // The toggle is saved even when cancelling, and awaited so the page closes only after
            // the save.
            await App.ParseMethods.setUserEmailSubscribedState(emailSubscribed.IsToggled);

            await Navigation.PopModalAsync();
        }

    }


}
