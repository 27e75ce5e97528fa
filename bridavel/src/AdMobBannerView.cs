/*
 * Placeholder ContentView with no content or behaviour of its own.
 */
using Xamarin.Forms;

namespace bridavel
{
    public class AdMobBannerView : ContentView
    {
        public AdMobBannerView()
        {
        }
    }
}
