/*
 * The app's tabbed page, with its tabs at the bottom; on Android CustomTabbedPageRenderer renders
 * it and sends "refreshPage" when a selected tab is tapped again.
 */
using Xamarin.Forms.PlatformConfiguration.AndroidSpecific;

namespace bridavel
{
    public class CustomTabbedPage : Xamarin.Forms.TabbedPage
    {
        public CustomTabbedPage()
        {
            On<Xamarin.Forms.PlatformConfiguration.Android>().SetToolbarPlacement(ToolbarPlacement.Bottom);
        }
    }
}
