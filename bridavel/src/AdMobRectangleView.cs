/*
 * Placeholder ContentView with no content or behaviour of its own.
 */
using Xamarin.Forms;

namespace bridavel
{
    public class AdMobRectangleView : ContentView
    {
        public AdMobRectangleView()
        {
        }
    }
}
