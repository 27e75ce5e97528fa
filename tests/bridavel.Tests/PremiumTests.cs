/*
 * Checks the upgrade screen reached from the Extras tab. Discount codes change the shown prices,
 * and anonymous users are sent to log in. An unpaid purchase unlocks nothing, and adverts depend
 * on who the user is and how many recipes they open. A stored subscription is ended by the daily
 * store check. Each test starts a fresh device, anonymous or signed up; the last one edits the
 * data folder between two device runs, so the second run starts with a subscription.
 */
using System.IO;
using System.Linq;
using System.Text.Json.Nodes;
using Xunit;

namespace bridavel.Tests
{
    public class PremiumTests
    {
        /// <summary>
        /// Shared start of the upgrade tests: it reaches the subscription screen from the Extras
        /// tab and fails the test if that screen does not show.
        /// </summary>
        static void OpenPremium(DeviceSession device)
        {
            device.Tap("[tab] Extras");
            device.Tap("Purchase Upgrade");
            Assert.True(device.Shows("Purchase Subscription"), device.Screen);
        }

        [Fact]
        public void DiscountCodesChangeThePricesTheStoreGives()
        {
            using var device = new DeviceSession().SkipToTabs();
            OpenPremium(device);
            Assert.True(device.Shows("29.99/year") && device.Shows("3.99/month"), device.Screen);

            // Submitting before any code is typed only asks for one.
            device.Tap("Submit");
            Assert.True(device.Shows("Please enter a discount code"), device.Screen);
            device.Tap("OK");
            device.Type("(Enter Discount Code)", "SPRING19");
            device.Tap("Submit");
            Assert.True(device.Shows("Sorry that code has expired"), device.Screen);
            device.Tap("OK");
            // Type finds the code field by the text it now holds, so each later Type names the
            // code typed before it.
            device.Type("SPRING19", "lean20");
            device.Tap("Submit");
            Assert.True(device.Shows("your code has been accepted"), device.Screen);
            device.Tap("OK");
            // 22.49 and 2.99 are what three quarters of 29.99 and 3.99 round to (22.4925 and
            // 2.9925).
            Assert.True(device.Shows("22.49/year") && device.Shows("2.99/month"), device.Screen);
            device.Type("lean20", "LEANFREE");
            device.Tap("Submit");
            device.Tap("OK");
            // 15.00 and 2.00 are what half of 29.99 and 3.99 round to.
            Assert.True(device.Shows("15.00/year") && device.Shows("2.00/month"), device.Screen);
            device.Type("LEANFREE", "NOSUCHCODE");
            device.Tap("Submit");
            Assert.True(device.Shows("Sorry that code was not recognised."), device.Screen);
            device.Tap("OK");
            // An unrecognised code drops the earlier discount, and the base prices come back.
            Assert.True(device.Shows("29.99/year") && device.Shows("3.99/month"), device.Screen);
        }

        [Fact]
        public void AnAnonymousUserIsSentToLogInAndTheLinksOpen()
        {
            using var device = new DeviceSession().SkipToTabs();
            OpenPremium(device);

            device.Tap("MANAGE EXISITING SUBSCRIPTION");
            Assert.True(device.Shows("(opened in the browser) https://play.google.com/store/account/"), device.Screen);
            // The privacy page opens inside the app, and its tap area closes it again.
            device.Tap("PRIVACY + TERMS OF USAGE");
            Assert.True(device.Shows("Web page: https://recipes-shop.example/privacy/"), device.Screen);
            device.Tap("[ tap area ]");

            // Restoring and buying both need a signed-in user. No Thanks dismisses the Not Logged
            // In dialog, and Yes Please leads to the Existing Users screen.
            device.Tap("RESTORE EXISTING SUBSCRIPTION");
            Assert.True(device.Shows("Not Logged In"), device.Screen);
            device.Tap("No Thanks");
            device.Tap("Buy Monthly");
            Assert.True(device.Shows("Not Logged In"), device.Screen);
            device.Tap("Yes Please!");
            Assert.True(device.Shows("Existing Users"), device.Screen);
        }

        [Fact]
        public void AnUnpaidPurchaseUnlocksNothingAndNothingIsRestored()
        {
            using var device = DeviceSession.SignedUp();
            OpenPremium(device);

            // Buying without paying shows two dialogs in turn: first that no payment was made,
            // then that the purchase failed. Each is closed with OK.
            device.Tap("Buy Yearly");
            Assert.True(device.Shows("The purchase was not completed: no payment was made."), device.Screen);
            device.Tap("OK");
            Assert.True(device.Shows("Sorry your purchase failed, please try again."), device.Screen);
            device.Tap("OK");
            device.Tap("RESTORE EXISTING SUBSCRIPTION");
            Assert.True(device.Shows("We could not find anything to restore"), device.Screen);
            device.Tap("OK");

            // Back returns to the Extras menu, which must still offer Logout and show no
            // subscription. Leaving the tab and coming back checks the menu once more.
            device.Back();
            Assert.True(device.Shows("Logout") && !device.Shows("Currently Subscribed"), device.Screen);
            device.Tap("[tab] Recipes");
            device.Tap("[tab] Extras");
            Assert.False(device.Shows("Currently Subscribed"), device.Screen);
        }

        [Fact]
        public void AnAnonymousUserSeesAnAdvertBeforeEachRecipe()
        {
            using var device = new DeviceSession().SkipToTabs();
            // An anonymous user gets the advert on the very first recipe opened. Closing it shows
            // the recipe itself.
            device.Tap("Free");
            device.Tap("Banana Overnight Oats");
            Assert.True(device.Shows("Advertisement"), device.Screen);
            device.Tap("CLOSE ADVERT");
            Assert.True(device.Shows("Banana Overnight Oats") && device.Shows("Method"), device.Screen);
        }

        [Fact]
        public void ASignedInUserWithoutAPurchaseSeesAnAdvertEveryThirdRecipe()
        {
            using var device = DeviceSession.SignedUp();
            device.Tap("Free");
            for (var view = 1; view <= 3; view++)
            {
                device.Tap("Banana Overnight Oats");
                // Views 1 and 2 must show no advert and view 3 must show one: Shows must equal
                // view == 3.
                Assert.True(device.Shows("Advertisement") == (view == 3), "view " + view + ":\n" + device.Screen);
                if (view == 3) device.Tap("CLOSE ADVERT");
                // Back returns to the list, so the next pass opens the same recipe again.
                device.Back();
            }
        }

        [Fact]
        public void TheDailyCheckEndsASubscriptionWhoseReceiptTheStoreRefuses()
        {
            string dataDir;
            // Disposing the first device sends quit, so its data is on disk before the JSON file
            // is edited.
            using (var device = DeviceSession.SignedUp())
                dataDir = device.DataDir;
            // A subscription recorded for this user as bought on another phone, with its store receipt.
            DeviceSession.EditJson(dataDir, "firebase-database.json", db =>
            {
                // Single fails the test unless the sign-up left exactly one user.
                var user = db["users"].AsObject().Single().Value;
                user["subscriptionDate"] = "2099-01-01";
                user["storePurchasedFrom"] = "PLAY";
                user["playSignedData"] = "{\"orderId\":\"GPA.1234\",\"productId\":\"zennovex_12month\"}";
            });

            using (var device = new DeviceSession(dataDir))
            {
                // The user looks at the tabs until the check (at most once a day) has had its answer.
                for (var look = 0; look < 5; look++)
                {
                    device.Tap("[tab] Extras");
                    if (!device.Shows("Currently Subscribed")) break;
                    device.Tap("[tab] Recipes");
                }
                Assert.False(device.Shows("Currently Subscribed"), device.Screen);
            }
            // Read after the second device has quit: the check must also have stored an empty
            // subscription date.
            var stored = JsonNode.Parse(File.ReadAllText(Path.Combine(dataDir, "firebase-database.json")))["users"].AsObject().Single().Value;
            Assert.Equal("", (string)stored["subscriptionDate"]);
        }
    }
}
