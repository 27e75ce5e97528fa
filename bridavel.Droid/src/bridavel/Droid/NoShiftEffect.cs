/*
 * Keeps the labels of a bottom navigation bar visible for every item.
 */
using System.ComponentModel;
using Android.Support.Design.Internal;
using Android.Support.Design.Widget;
using Android.Views;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using bridavel.Droid;

[assembly: ExportEffect(typeof(NoShiftEffect), nameof(NoShiftEffect))]
namespace bridavel.Droid
{
    public class NoShiftEffect : PlatformEffect
    {
        protected override void OnAttached()
        {
            // Expects the bar as the second child of the container's first child; with any other
            // layout the effect returns and does nothing.
            if(!(Container.GetChildAt(0) is ViewGroup layoutBottom)) return;
            if (!(layoutBottom.GetChildAt(1) is BottomNavigationView bottomView)) return;
            bottomView.LabelVisibilityMode = Android.Support.Design.Widget.LabelVisibilityMode.LabelVisibilityLabeled;
        }

        protected override void OnDetached()
        {

        }
    }
}
