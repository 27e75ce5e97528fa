// The recipe detail jobs (servings, units, ticks, method, edit, auto adjust, shopping, Google Fit), driven on the device.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Xunit;

namespace bridavel.Tests
{
    public class RecipeDetailTests
    {
        /// <summary>
        /// Data folder of one signed-up user. The first test that needs it builds it, and after
        /// that it is only copied.
        /// </summary>
        static string signedUpData;

        /// <summary>A data folder holding a signed-up user (no subscription) with the first-run help seen; each test gets its own copy.</summary>
        static string SignedUpCopy()
        {
            // The first call signs up once and keeps the folder after that device quits. Every
            // call returns a new copy, so one test's ticks, units and edits never reach another.
            if (signedUpData == null)
                using (var device = DeviceSession.SignedUp())
                    signedUpData = device.DataDir;
            return DeviceSession.CopyData(signedUpData);
        }

        static DeviceSession OpenRecipe(string title, string dataDir = null, IDictionary<string, string> env = null)
        {
            // With no folder given, each device starts on its own copy. The extra environment
            // variables reach only this device process.
            var device = new DeviceSession(dataDir ?? SignedUpCopy(), env);
            // When the tabs are not on screen, as with the empty folder in
            // AnonymousUsersAreAskedToLogIn, SkipToTabs signs in anonymously.
            if (!device.Shows("[tab] Recipes")) device.SkipToTabs();
            // Tap would take the first line merely containing Free; ExactLine needs the whole text
            // to be Free.
            device.Do("tap " + ExactLine(device, "Free"));
            Open(device, title);
            Assert.True(device.Shows("Method"), device.Screen);
            return device;
        }

        /// <summary>Opens a recipe from the list, closing the advert users without a purchase see now and then.</summary>
        static void Open(DeviceSession device, string title)
        {
            device.Tap(title);
            // A signed-in user without a purchase gets an advert on some views, so the advert is
            // closed only when it shows.
            if (device.Shows("CLOSE ADVERT")) device.Tap("CLOSE ADVERT");
        }

        static int ExactLine(DeviceSession device, string text)
        {
            // Length > 5 keeps Text from reading into the five-character number field alone. First
            // throws if no line's text is exactly the given text.
            var line = device.Lines.First(l => l.Length > 5 && DeviceSession.Text(l) == text);
            return DeviceSession.Number(line);
        }

        /// <summary>The text of the line "offset" lines from the first line holding the text (amounts and check boxes sit above their name).</summary>
        static string Near(DeviceSession device, string text, int offset)
        {
            var n = device.Line(text) + offset;
            return DeviceSession.Text(device.Lines.First(l => DeviceSession.Number(l) == n));
        }

        internal static void AcceptFreeOffer(DeviceSession device, string button)
        {
            // A paid button first offers a one-off free use. Yes Please accepts it and OK closes
            // the confirmation, and the caller taps the button again to use the feature.
            device.Tap(button);
            Assert.True(device.Shows("offer you the chance"), device.Screen);
            device.Tap("Yes Please");
            device.Tap("OK");
        }

        /// <summary>
        /// Parses what follows 'Calories ' on the first line holding it, so 'Calories 412' gives
        /// 412.
        /// </summary>
        static int Calories(DeviceSession device) => int.Parse(device.Lines.First(l => l.Contains("Calories ")).Split("Calories ")[1].Trim());

        [Fact]
        public void ServingsScaleTheAmountsAndAreKept()
        {
            string data;
            using (var device = OpenRecipe("Garlic Chicken"))
            {
                data = device.DataDir;
                // The control one line above SWITCH UNITS raises the servings. One tap gives 2.5
                // servings and 375 g of chicken, which is 150 g a serving.
                device.TapAt("SWITCH UNITS", -1);
                Assert.True(device.Shows("Serves 2.5"), device.Screen);
                Assert.Equal("375 g", Near(device, "Chicken breast", -1));
            }
            using (var device = OpenRecipe("Garlic Chicken", data))
            {
                Assert.True(device.Shows("Obtetixnts for 2.5 servings"), device.Screen);
                Assert.Equal("375 g", Near(device, "Chicken breast", -1));
                // The control two lines above lowers the servings. Five taps take 2.5 to 0.5, and
                // 0.5 × 150 g gives the asserted 75 g.
                for (var i = 0; i < 5; i++) device.TapAt("SWITCH UNITS", -2);
                Assert.True(device.Shows("Serves 0.5"), device.Screen);
                Assert.Equal("75 g", Near(device, "Chicken breast", -1));
            }
        }

        [Fact]
        public void UnitsSwitchShowsUsAmountsAndIsKept()
        {
            string data;
            using (var device = OpenRecipe("Garlic Chicken"))
            {
                data = device.DataDir;
                device.Tap("SWITCH UNITS");
                Assert.True(device.Shows("Units: U.S."), device.Screen);
                Assert.Equal("5.2 oz", Near(device, "Brown rice", -1));
                Assert.Equal("0.4 fl Oz", Near(device, "Olive oil", -1));
                // The edit page reads each row's own U.S. unit, so it shows the same calories.
                var calories = Calories(device);
                AcceptFreeOffer(device, "Edit Obtetixnt Amounts");
                // This second tap opens the edit page, now that the free use is accepted.
                device.Tap("Edit Obtetixnt Amounts");
                Assert.Equal(calories, Calories(device));
            }
            using (var device = OpenRecipe("Banana", data))
            {
                // A different recipe on a new device also shows U.S. units, so the choice is
                // stored beyond one recipe.
                Assert.True(device.Shows("Units: U.S."), device.Screen);
                Assert.Equal("8.4 fl Oz", Near(device, "Semi-skimmed milk", -1));
            }
        }

        [Fact]
        public void TickedObtetixntsAreKeptPerRecipeAndRow()
        {
            string data;
            int before, after;
            using (var device = OpenRecipe("Garlic Chicken"))
            {
                data = device.DataDir;
                before = Calories(device);
                // Tick boxes sit two lines above their name. Unticking brown rice drops the
                // shopping count from 5 to 4 and lowers the calorie total.
                device.TapAt("Brown rice", -2);
                Assert.Equal("[ ]", Near(device, "Brown rice", -2));
                Assert.True(device.Shows("Add 4 Items To Shopping"), device.Screen);
                after = Calories(device);
                Assert.True(after < before, device.Screen);
            }
            using (var device = OpenRecipe("Garlic Chicken", data))
            {
                // On a new device the ticks hold and the calories match the reduced total.
                Assert.Equal("[ ]", Near(device, "Brown rice", -2));
                Assert.Equal("[x]", Near(device, "Chicken breast", -2));
                Assert.True(device.Shows("Add 4 Items To Shopping"), device.Screen);
                Assert.Equal(after, Calories(device));
                device.Back();
                Open(device, "Banana");
                Assert.Equal("[x]", Near(device, "Rolled oats", -2));
            }
        }

        [Fact]
        public void MethodStepsAreCrossedOffAndReset()
        {
            string data;
            using (var device = OpenRecipe("Garlic Chicken"))
            {
                data = device.DataDir;
                device.Tap("Cook the rice");
                // A crossed-off step is printed with a leading ~.
                Assert.True(device.Shows("~Cook the rice"), device.Screen);
                Assert.False(device.Shows("~Add the garlic"), device.Screen);
            }
            using (var device = OpenRecipe("Garlic Chicken", data))
            {
                Assert.True(device.Shows("~Cook the rice"), device.Screen);
                device.Tap("Reset Method");
                // Reset Method clears every ~, and the third device proves the reset was stored
                // too.
                Assert.False(device.Shows("~"), device.Screen);
            }
            using (var device = OpenRecipe("Garlic Chicken", data))
                Assert.False(device.Shows("~"), device.Screen);
        }

        [Fact]
        public void EditedAmountsAreSavedAndShownInTheRecipe()
        {
            string data;
            using (var device = OpenRecipe("Garlic Chicken"))
            {
                data = device.DataDir;
                AcceptFreeOffer(device, "Edit Obtetixnt Amounts");
                device.Tap("Edit Obtetixnt Amounts");
                var before = Calories(device);
                // The edit page shows brown rice's entry as 75, while the recipe shows it as 150
                // g.
                Assert.Equal("Entry: 75", Near(device, "Brown rice", -2));
                device.TypeAt("Brown rice", -2, "50");
                Assert.True(Calories(device) < before, device.Screen);
                device.Tap("Save Changes");
                Assert.True(device.Shows("Obtetixnts Saved"), device.Screen);
                Assert.True(device.Shows("(Showing your edited amounts)"), device.Screen);
                // The saved entry of 50 shows as 100 g, the same factor of two as 75 to 150 g.
                Assert.Equal("100 g", Near(device, "Brown rice", -1));
            }
            using (var device = OpenRecipe("Garlic Chicken", data))
            {
                Assert.Equal("100 g", Near(device, "Brown rice", -1));
                // Reset and close without saving keeps the saved amounts.
                device.Tap("Edit Obtetixnt Amounts");
                // Reset restores the entry 75 on the edit page, but closing through the tap area
                // without saving keeps the saved 100 g.
                device.Tap("Reset");
                Assert.Equal("Entry: 75", Near(device, "Brown rice", -2));
                device.Tap("tap area");
                device.Back();
                Open(device, "Garlic Chicken");
                Assert.Equal("100 g", Near(device, "Brown rice", -1));
                // Reset and save brings back the recipe's own amounts.
                device.Tap("Edit Obtetixnt Amounts");
                device.Tap("Reset");
                device.Tap("Save Changes");
                Assert.Equal("150 g", Near(device, "Brown rice", -1));
            }
        }

        [Fact]
        public void AmountsThatAreNotNumbersAreRefused()
        {
            using var device = OpenRecipe("Garlic Chicken");
            AcceptFreeOffer(device, "Edit Obtetixnt Amounts");
            device.Tap("Edit Obtetixnt Amounts");
            device.TypeAt("Brown rice", -2, "50");
            device.Tap("Save Changes");
            device.Tap("Edit Obtetixnt Amounts");
            device.TypeAt("Brown rice", -2, "25");
            device.TypeAt("Chicken breast", -2, "lots");
            device.Tap("Save Changes");
            // The message names the field by its full row text.
            Assert.True(device.Shows("The value entered for field Chicken breast, diced is not a number."), device.Screen);
            device.Tap("OK");
            device.Tap("tap area");
            // Nothing of the refused save is kept: the recipe still shows the saved amounts.
            device.Back();
            device.Tap("Garlic Chicken");
            // The valid 25 from the refused save is not kept either: brown rice still shows 100 g
            // from the first save.
            Assert.Equal("100 g", Near(device, "Brown rice", -1));
        }

        [Fact]
        public void AutoAdjustMeetsTheCalorieGoal()
        {
            using var device = OpenRecipe("Garlic Chicken");
            AcceptFreeOffer(device, "Auto Adjust Recipe");
            device.Tap("Auto Adjust Recipe");
            // The goal field is one line below its prompt and the adjust button two lines below. A
            // word in the field is refused.
            device.TypeAt("Enter the calorie goal", 1, "plenty");
            device.TapAt("Enter the calorie goal", 2);
            Assert.True(device.Shows("The value entered for the calorie goal is not a number."), device.Screen);
            device.Tap("OK");
            device.TypeAt("Enter the calorie goal", 1, "350");
            device.TapAt("Enter the calorie goal", 2);
            Assert.True(device.Shows("Recipe adjusted"), device.Screen);
            device.Tap("OK");
            var calories = Calories(device);
            // The adjusted total must land between 330 and the goal of 350.
            Assert.InRange(calories, 330, 350);
            // The largest items are scaled down; the small ones keep their amounts.
            Assert.True(double.Parse(Near(device, "Brown rice", -2).Substring(7)) < 75, device.Screen);
            Assert.Equal("Entry: 100", Near(device, "Broccoli florets", -2));
            Assert.Equal("Entry: 5", Near(device, "Olive oil", -2));
            // Saving keeps the adjusted amounts, so the recipe shows the same total as the edit
            // page.
            device.Tap("Save Changes");
            Assert.Equal(calories, Calories(device));
        }

        [Fact]
        public void TickedObtetixntsAreAddedToTheShoppingList()
        {
            using var device = OpenRecipe("Garlic Chicken");
            // The button reads Add 5 Items while five rows are ticked; after brown rice is
            // unticked it reads Add 4.
            AcceptFreeOffer(device, "Add 5 Items To Shopping");
            device.TapAt("Brown rice", -2);
            device.Tap("Add 4 Items To Shopping");
            Assert.True(device.Shows("Added To Shopping List"), device.Screen);
            // The second tap adds the same items again. The 20 ml of olive oil fits two adds of 10
            // ml, its entry of 5 doubled like brown rice's 75.
            device.Tap("Add 4 Items To Shopping");
            device.Back();
            device.Tap("[tab] Shopping List");
            Assert.True(device.Shows("600 g Chicken breast"), device.Screen);
            Assert.True(device.Shows("20 ml Olive oil"), device.Screen);
            Assert.False(device.Shows("Brown rice"), device.Screen);
            Assert.False(device.Shows("Salt"), device.Screen);
        }

        [Fact]
        public void FreeOffersCoverOneRecipeEach()
        {
            using var device = OpenRecipe("Garlic Chicken");
            // Both free uses are taken on Garlic Chicken. On Banana each paid button asks instead,
            // so one free use covers one recipe.
            AcceptFreeOffer(device, "Edit Obtetixnt Amounts");
            AcceptFreeOffer(device, "Add 5 Items To Shopping");
            device.Back();
            device.Tap("Banana");
            foreach (var button in new[] { "Edit Obtetixnt Amounts", "Auto Adjust Recipe", "Add 3 Items To Shopping" })
            {
                device.Tap(button);
                Assert.True(device.Shows("Would you like to know more"), device.Screen);
                device.Tap("No Thanks");
            }
            device.Tap("Add 3 Items To Shopping");
            device.Tap("Yes Please");
            Assert.True(device.Shows("Purchase Subscription"), device.Screen);
        }

        [Fact]
        public void AnonymousUsersAreAskedToLogIn()
        {
            // An empty new folder starts on the welcome screen, so the recipe is opened as an
            // anonymous user.
            using var device = OpenRecipe("Garlic Chicken", Directory.CreateTempSubdirectory("bridavel-test-").FullName);
            foreach (var button in new[] { "Edit Obtetixnt Amounts", "Auto Adjust Recipe", "Add 5 Items To Shopping" })
            {
                // No Thanks closes the login prompt and leaves the recipe on screen for the next
                // button.
                device.Tap(button);
                Assert.True(device.Shows("Not Logged In"), device.Screen);
                device.Tap("No Thanks");
            }
        }

        [Fact]
        public void NutritionIsAddedToGoogleFit()
        {
            // The two devices differ only in this variable; both start from fresh copies of the
            // signed-up folder.
            using (var device = OpenRecipe("Garlic Chicken", null, new Dictionary<string, string> { ["BRIDAVEL_GOOGLE_ACCOUNT"] = "cook@example.com" }))
            {
                var calories = Calories(device);
                device.Tap("Add To Google Fit");
                // Single fails unless exactly one log line starts with [Google Fit]. That line
                // must carry the recipe name, the calories shown and the protein.
                var written = device.Log.Single(l => l.StartsWith("[Google Fit]"));
                Assert.Contains("food_item=Garlic Chicken with Broccoli Rice", written);
                Assert.Contains("calories=" + calories, written);
                Assert.Contains("protein=44.7", written);
            }
            using (var device = OpenRecipe("Garlic Chicken"))
            {
                device.Tap("Add To Google Fit");
                // Without the variable the app shows an error and logs nothing for Google Fit.
                Assert.True(device.Shows("Unable to connect to Google Fit"), device.Screen);
                Assert.DoesNotContain(device.Log, l => l.StartsWith("[Google Fit]"));
            }
        }
    }
}
