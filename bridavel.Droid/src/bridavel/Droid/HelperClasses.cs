/*
 * The app's IHelperClasses on Android: the pages are laid out inside the system bars, so there is no
 * safe-area inset to add.
 */
using bridavel.Droid;
using Xamarin.Forms;

[assembly: Dependency(typeof(HelperClasses))]
namespace bridavel.Droid
{
    public class HelperClasses : IHelperClasses
    {
        public Thickness SafeArea()
        {
            return new Thickness(0);
        }
    }
}
