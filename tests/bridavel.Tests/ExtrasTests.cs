using Xunit;

namespace bridavel.Tests
{
    /// <summary>Steps from the device start to the tabs, shared by the Extras, premium and push tests.</summary>
    static class ToTheTabs
    {
        /// <summary>The help slides, when shown (once per settings): Next, Next, Done.</summary>
        public static void DismissHelp(DeviceSession device)
        {
            if (!device.Shows("ExtraText: Next")) return;
            device.Tap("ExtraText: Next");
            device.Tap("ExtraText: Next");
            device.Tap("ExtraText: Done");
        }

        /// <summary>"Skip for now" on the Welcome screen: an anonymous user at the tabs.</summary>
        public static void Skip(DeviceSession device)
        {
            device.Tap("Skip for now");
            DismissHelp(device);
        }
    }

    public class ExtrasTests
    {
        [Fact]
        public void WebPagesAndOutsideLinksOpenFromTheMenu()
        {
            using var device = new DeviceSession();
            ToTheTabs.Skip(device);
            device.Tap("[tab] Extras");

            device.Tap("Credits");
            Assert.True(device.Shows("Web page: https://www.recipesite.example/credits/"), device.Screen);
            Assert.True(device.Shows("Credits"), device.Screen);
            device.Tap("[ tap area ]");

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
            using var device = new DeviceSession();
            ToTheTabs.Skip(device);
            device.Tap("[tab] Extras");

            device.Tap("Help Manual");
            Assert.True(device.Shows("Welcome") && !device.Shows("ExtraText: Previous"), device.Screen);
            device.Tap("ExtraText: Next");
            Assert.True(device.Shows("Handy Tips"), device.Screen);
            device.Tap("ExtraText: Previous");
            Assert.True(device.Shows("Welcome") && !device.Shows("ExtraText: Previous"), device.Screen);
            device.Tap("ExtraText: Next");
            device.Tap("ExtraText: Next");
            Assert.True(device.Shows("More Tips & Enjoy") && device.Shows("ExtraText: Done"), device.Screen);
            device.Tap("ExtraText: Done");
            Assert.True(device.Shows("[tab] Extras (selected)"), device.Screen);
        }

        [Fact]
        public void TheMenuFollowsWhoIsSignedIn()
        {
            using var device = new DeviceSession();
            ToTheTabs.Skip(device);
            device.Tap("[tab] Extras");
            Assert.True(device.Shows("Login") && !device.Shows("Logout") && !device.Shows("User Management"), device.Screen);
            device.Tap("Login");
            Assert.True(device.Shows("Existing Users"), device.Screen);

            AccountTests.SignUp(device, "cook@example.com", "secret123", newsletter: true);
            device.Tap("[tab] Extras");
            Assert.True(device.Shows("Logout") && !device.Shows("Login"), device.Screen);
            Assert.False(device.Shows("Currently Subscribed"), device.Screen);
            device.Tap("User Management");
            Assert.True(device.Shows("Manage Account"), device.Screen);
            device.Tap("[ tap area ]");

            device.Tap("Logout");
            device.Tap("Cancel");
            Assert.True(device.Shows("Remain Logged In"), device.Screen);
            device.Tap("OK");
            device.Tap("Logout");
            device.Tap("OK");
            Assert.True(device.Shows("Existing Users"), device.Screen);
            device.Tap("Skip for now");
            device.Tap("[tab] Extras");
            Assert.True(device.Shows("Login") && !device.Shows("Logout"), device.Screen);
        }
    }
}
