/*
 * The app's AdMobInterView on Android: shows an interstitial advert. The advert is a plain stand-in,
 * a full-screen page with a close button, shown over the app as its own screen: it goes on top once the
 * app's current work (such as opening the page that asked for it) is done; OnPresented runs once it is on screen.
 */
using System;
using System.Threading.Tasks;
using bridavel.Droid;
using Xamarin.Forms;

[assembly: Dependency(typeof(AdMobInterViewDroid))]
namespace bridavel.Droid
{
    public class AdMobInterViewDroid : AdMobInterView
    {
        public async Task Show(Action OnPresented = null)
        {
            var closeButton = new Button { Text = "Close Advert" };
            var advertPage = new ContentPage
            {
                Content = new StackLayout
                {
                    Children =
                    {
                        new Label { Text = "Advertisement" },
                        closeButton
                    }
                }
            };
            closeButton.Clicked += async (sender, e) => await advertPage.Navigation.PopModalAsync();

            await Task.Yield();
            await Application.Current.MainPage.Navigation.PushModalAsync(advertPage);
            OnPresented?.Invoke();
        }
    }
}
