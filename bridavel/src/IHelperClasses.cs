/*
 * Single method returning the safe-area insets as a Xamarin.Forms Thickness.
 */
using Xamarin.Forms;

namespace bridavel
{
    public interface IHelperClasses
    {
        Thickness SafeArea();
    }
}
