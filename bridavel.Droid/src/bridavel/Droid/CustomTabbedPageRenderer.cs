/*
 * Android renderer for CustomTabbedPage that, once a page is first attached, searches its view
 * tree for the bottom navigation bar and registers itself as that bar's reselect listener. When
 * the user taps the tab that is already selected, it sends a "refreshPage" message through
 * MessagingCenter with App.tabController as sender, so subscribers can reload the current page.
 */
using Android.Content;
using Android.Support.Design.Widget;
using Android.Views;
using bridavel;
using bridavel.Droid;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using Xamarin.Forms.Platform.Android.AppCompat;

[assembly: ExportRenderer(typeof(CustomTabbedPage), typeof(CustomTabbedPageRenderer))]
namespace bridavel.Droid
{
    public class CustomTabbedPageRenderer : TabbedPageRenderer, BottomNavigationView.IOnNavigationItemReselectedListener
    {
        public CustomTabbedPageRenderer(Context context) : base(context)
        {
        }

        protected override void OnElementChanged(ElementChangedEventArgs<TabbedPage> e)
        {
            base.OnElementChanged(e);
            // The search runs only on first attach with a new element, so the listener is
            // registered once per renderer.
            if (e.OldElement == null)
            {
                if (e.NewElement != null)
                {
                    // Only children and grandchildren are searched; a bar nested deeper is never
                    // found, and reselection then sends nothing.
                    for (var i = 0; i <= ViewGroup.ChildCount - 1; i++)
                    {
                        global::Android.Views.View child = ViewGroup.GetChildAt(i);
                        var childGroup = child as ViewGroup;
                        if (childGroup != null)
                        {
                            for (var j = 0; j <= childGroup.ChildCount - 1; j++)
                            {
                                global::Android.Views.View subChild = childGroup.GetChildAt(j);
                                var menuView = subChild as BottomNavigationView;
                                if (menuView != null)
                                {
                                    menuView.SetOnNavigationItemReselectedListener(this);
                                }
                            }
                        }
                    }

                }
            }
        }


  
        void BottomNavigationView.IOnNavigationItemReselectedListener.OnNavigationItemReselected(global::Android.Views.IMenuItem item)
        {
            // Sent for whichever tab is reselected; the item is not passed on, so subscribers
            // cannot tell which tab was tapped.
            MessagingCenter.Send<CustomTabbedPage>(App.tabController, "refreshPage");
        }
    }
}
