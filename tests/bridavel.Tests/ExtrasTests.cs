/*
 * Checks the Extras menu for an anonymous user, each test on its own device with a fresh data
 * folder. Menu entries open an in-app web page, an outside link, a dialog or the subscription
 * screen, and the help slides page forward, back and close.
 */
using Xunit;

namespace bridavel.Tests
{
    public class ExtrasTests
    {
        [Fact]
        public void WebPagesAndOutsideLinksOpenFromTheMenu()
        {
            using var device = new DeviceSession().SkipToTabs();
            device.Tap("[tab] Extras");

            // Credits opens a web page inside the app, and tapping its tap area closes it so the
            // menu is on top for the next entry.
            device.Tap("Credits");
            Assert.True(device.Shows("Web page: https://www.recipesite.example/credits/"), device.Screen);
            Assert.True(device.Shows("Credits"), device.Screen);
            device.Tap("[ tap area ]");

            // Each outside link opens in the browser and leaves the menu on screen, so the next
            // link can be tapped straight away.
            device.Tap("Follow us on Instagram");
            Assert.True(device.Shows("(opened in the browser) https://www.instagram.com/zennovex"), device.Screen);
            device.Tap("Follow us on Facebook");
            Assert.True(device.Shows("(opened in the browser) https://www.facebook.com/zennovex"), device.Screen);
            device.Tap("Leave a Review");
            Assert.True(device.Shows("(opened in the browser) market://details?id=ANDROID_PACKAGE_ID"), device.Screen);

            device.Tap("App Info");
            Assert.True(device.Shows("1.0.0") && device.Shows("User ID: "), device.Screen);
            device.Tap("OK");

            device.Tap("Whats New");
            Assert.True(device.Shows("Versions : 2.3.0-2.3.2"), device.Screen);
            device.Tap("[ image close_circle_button ]");

            device.Tap("Purchase Upgrade");
            Assert.True(device.Shows("Purchase Subscription"), device.Screen);
        }

        [Fact]
        public void HelpSlidesGoForwardBackAndCloseOnDone()
        {
            using var device = new DeviceSession().SkipToTabs();
            device.Tap("[tab] Extras");

            device.Tap("Help Manual");
            // The first slide has no Previous button, and going back from the second slide brings
            // that state back.
            Assert.True(device.Shows("Welcome") && !device.Shows("ExtraText: Previous"), device.Screen);
            device.Tap("ExtraText: Next");
            Assert.True(device.Shows("Handy Tips"), device.Screen);
            device.Tap("ExtraText: Previous");
            Assert.True(device.Shows("Welcome") && !device.Shows("ExtraText: Previous"), device.Screen);
            device.Tap("ExtraText: Next");
            device.Tap("ExtraText: Next");
            Assert.True(device.Shows("More Tips & Enjoy") && device.Shows("ExtraText: Done"), device.Screen);
            // Done on the third slide closes the help and leaves the Extras tab selected.
            device.Tap("ExtraText: Done");
            Assert.True(device.Shows("[tab] Extras (selected)"), device.Screen);
        }
    }
}
