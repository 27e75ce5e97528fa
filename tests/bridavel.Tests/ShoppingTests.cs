// The shopping list (recipe and personal items, amounts, clearing, sharing), driven through the stand-in device as a user does.
using Xunit;

namespace bridavel.Tests
{
    public class ShoppingTests
    {
        // The Free recipe's add-to-shopping button (taking the one free try it offers first, when it does).
        static void AddFromRecipe(DeviceSession device, string recipe, bool freeTry)
        {
            // Starts from the Recipes tab whatever tab the caller is on, and reaches the recipe
            // through the Dinner category. Callers pass a leading part of the title.
            device.Tap("[tab] Recipes");
            device.Tap("Dinner");
            device.Tap(recipe);
            // Callers pass true for the first add on fresh data and false in later sessions on the
            // same data.
            if (freeTry) RecipeDetailTests.AcceptFreeOffer(device, "Items To Shopping");
            device.Tap("Items To Shopping");
            // The confirmation is checked on the whole screen text before Back returns to the
            // category list.
            Assert.Contains("Added To Shopping List", device.Screen);
            device.Back();
        }

        static void AddPersonal(DeviceSession device, string name)
        {
            device.Tap("Add Item");
            device.Type("(Enter your list item)", name);
        }

        // Each row is its check box (TapAt(text, -1)), its text and its edit (pencil) area (TapAt(text, 1)).
        static string Trash(DeviceSession d) => RecipeTests.TapNth(d, "[ image", 1);
        /// <summary>
        /// On the shopping list screen the first image line opens the clearing options and the
        /// second the sharing options. Both go through RecipeTests.TapNth.
        /// </summary>
        static string Share(DeviceSession d) => RecipeTests.TapNth(d, "[ image", 2);

        [Fact]
        public void ListShowsRecipeAndPersonalItemsTogetherOrByRecipe()
        {
            // Adding items needs an account, so these tests start signed up. The anonymous case is
            // the last test.
            using var device = DeviceSession.SignedUp();
            AddFromRecipe(device, "Garlic Chicken", true);
            device.Tap("[tab] Shopping List");
            AddPersonal(device, "Milk");

            // The combined view puts the heading before the recipe's items, the recipe items
            // before Personal Items, and shows no recipe title.
            Assert.True(device.Line("Obtetixnts") < device.Line("150 g Brown rice"), device.Screen);
            Assert.True(device.Line("10 ml Olive oil") < device.Line("Personal Items"), device.Screen);
            Assert.True(device.Line("Personal Items") < device.Line("Milk"), device.Screen);
            Assert.False(device.Shows("Garlic Chicken with Broccoli Rice"), device.Screen);

            // Split by recipe, the title heads its items and the personal items still show.
            device.Tap("BY RECIPE");
            Assert.True(device.Shows("Shopping items split by recipe"), device.Screen);
            Assert.True(device.Line("Garlic Chicken with Broccoli Rice") < device.Line("150 g Brown rice"), device.Screen);
            Assert.True(device.Shows("Milk"), device.Screen);
        }

        [Fact]
        public void RecipeAddedAgainAfterARestartAddsToItsAmounts()
        {
            string dir;
            using (var device = DeviceSession.SignedUp())
            {
                dir = device.DataDir;
                AddFromRecipe(device, "Garlic Chicken", true);
            }

            using var again = new DeviceSession(dir);
            // Adding the same recipe again in a new session on the same data sums the amounts. 150
            // g plus 150 g gives one 300 g line, not a second 150 g line.
            AddFromRecipe(again, "Garlic Chicken", false);
            again.Tap("[tab] Shopping List");
            again.Tap("BY RECIPE");
            Assert.True(again.Shows("300 g Brown rice"), again.Screen);
            Assert.False(again.Shows("150 g Brown rice"), again.Screen);
        }

        [Fact]
        public void PersonalItemIsAddedRenamedTickedAndClearedAndTheListIsKept()
        {
            string dir;
            using (var device = DeviceSession.SignedUp())
            {
                dir = device.DataDir;
                device.Tap("[tab] Shopping List");
                AddPersonal(device, "Milk");
                AddPersonal(device, "Bread");
                Assert.False(device.Shows("No personal items added."), device.Screen);

                // TapAt(name, 1) opens the row's edit area, and Type replaces "Milk" in the entry.
                device.TapAt("Milk", 1);
                device.Type("Entry: Milk", "Oat milk");
                Assert.True(device.Shows("Oat milk"), device.Screen);

                // Ticking Bread shows [x] in its box two lines above the text, while Oat milk's
                // box stays [ ].
                device.TapAt("Bread", -1);
                Assert.Contains("[x]", device.Lines[device.Line("Bread") - 2]);
                Assert.Contains("[ ]", device.Lines[device.Line("Oat milk") - 2]);

                // Clearing checked items removes only the ticked Bread.
                Trash(device);
                device.Tap("Clear checked items");
                Assert.True(device.Shows("Cleared all checked items"), device.Screen);
                Assert.False(device.Shows("Bread"), device.Screen);
                Assert.True(device.Shows("Oat milk"), device.Screen);
            }

            // After the restart both the rename and the clearing are still in place.
            using var again = new DeviceSession(dir);
            again.Tap("[tab] Shopping List");
            Assert.True(again.Shows("Oat milk"), again.Screen);
            Assert.False(again.Shows("Bread"), again.Screen);
        }

        [Fact]
        public void AmountsAreEditedPerRecipeOrTogetherAndTheWholeListCleared()
        {
            string dir;
            using (var device = DeviceSession.SignedUp())
            {
                dir = device.DataDir;
                AddFromRecipe(device, "Garlic Chicken", true);
                device.Tap("[tab] Shopping List");
                // A line from a single recipe asks for one amount: 150 becomes 120.
                device.TapAt("150 g Brown rice", 1);
                Assert.True(device.Shows("Obtetixnt :"), device.Screen);
                device.Type("Entry: 150", "120");
                Assert.True(device.Shows("120 g Brown rice"), device.Screen);
            }

            // An account whose subscription the server holds may add a second recipe with the same obtetixnt.
            DeviceSession.EditJson(dir, "firebase-database.json", db =>
            {
                // Each stored user gets a subscription date, so the account counts as subscribed
                // in the next session.
                foreach (var user in db["users"].AsObject()) user.Value["subscriptionDate"] = "2099-01-01";
            });

            using (var device = new DeviceSession(dir))
            {
                // Curry's 150 g of rice is added to Chicken's edited 120 g, giving 270 g on the
                // combined line.
                AddFromRecipe(device, "Chickpea and Spinach Curry", false);
                device.Tap("[tab] Shopping List");
                Assert.True(device.Shows("270 g Brown rice"), device.Screen);

                // A combined line opens an editor with one entry per recipe, each named by its
                // current amount. 120 (Chicken) becomes 90 and 150 (Curry) becomes 45, for a total
                // of 135.
                device.TapAt("270 g Brown rice", 1);
                Assert.True(device.Shows("Edit Obtetixnts"), device.Screen);
                device.Type("Entry: 120", "90");
                device.Type("Entry: 150", "45");
                device.Tap("Save Changes");
                Assert.True(device.Shows("135 g Brown rice"), device.Screen);
                // Split by recipe, each amount sits under its own title, with Curry listed first.
                device.Tap("BY RECIPE");
                Assert.True(device.Line("Chickpea and Spinach Curry") < device.Line("45 g Brown rice"), device.Screen);
                Assert.True(device.Line("45 g Brown rice") < device.Line("Garlic Chicken with Broccoli Rice"), device.Screen);
                Assert.True(device.Line("Garlic Chicken with Broccoli Rice") < device.Line("90 g Brown rice"), device.Screen);

                // Clearing the entire list empties both the recipe and the personal sections.
                Trash(device);
                device.Tap("Clear entire shopping list");
                Assert.True(device.Shows("No recipes added."), device.Screen);
                Assert.True(device.Shows("No personal items added."), device.Screen);
            }
        }

        [Fact]
        public void ListIsSharedByEmailCombinedOrPerRecipe()
        {
            using var device = DeviceSession.SignedUp();
            device.Tap("[tab] Shopping List");
            // Sharing an empty list only shows a message, and nothing with [email] reaches the
            // log.
            Share(device);
            device.Tap("Share Combined List");
            Assert.True(device.Shows("Shopping list is empty"), device.Screen);
            Assert.DoesNotContain(device.Log, l => l.Contains("[email]"));

            AddFromRecipe(device, "Garlic Chicken", true);
            device.Tap("[tab] Shopping List");
            AddPersonal(device, "Milk");
            // Milk is ticked here, and the mail below shows it struck through with a tick mark.
            device.TapAt("Milk", -1);

            Share(device);
            device.Tap("Share Per Recipe");
            Assert.True(device.Shows("Sharing shopping list split by recipe"), device.Screen);
            // The log lines are joined into one text, so Contains can search the mail's subject
            // and body.
            var mail = string.Join("\n", device.Log);
            Assert.Contains("Subject: Sharing shopping list split by recipe from ZennoVex", mail);
            Assert.Contains("<h2>   Garlic Chicken with Broccoli Rice</h2><ul><li>200 g Broccoli</li>", mail);
            Assert.Contains("<h1>Personal Items</h1><ul><li><strike>✓Milk</strike></li>", mail);
        }

        [Fact]
        public void AmountThatIsNotANumberIsRefusedAndZeroLeavesTheName()
        {
            using (var device = DeviceSession.SignedUp())
            {
                AddFromRecipe(device, "Garlic Chicken", true);
                device.Tap("[tab] Shopping List");
                device.TapAt("150 g Brown rice", 1);
                // A value that is not a number is refused with a message. OK closes the message
                // and Cancel leaves the amount at 150.
                device.Type("Entry: 150", "lots");
                Assert.True(device.Shows("The value entered is not a valid number."), device.Screen);
                device.Tap("[ OK ]");
                device.Tap("Cancel");
                Assert.True(device.Shows("150 g Brown rice"), device.Screen);

                device.TapAt("150 g Brown rice", 1);
                // Zero keeps the item but drops its amount and unit, so the line reads only the
                // name.
                device.Type("Entry: 150", "0");
                Assert.Equal("Brown rice", DeviceSession.Text(device.Lines[device.Line("Brown rice") - 1]));
            }
        }

        [Fact]
        public void AnonymousUserIsAskedToLogInToAddAnItem()
        {
            using (var anon = new DeviceSession().SkipToTabs())
            {
                anon.Tap("[tab] Shopping List");
                // Add Item without an account asks the user to log in, and No Thanks adds nothing.
                anon.Tap("Add Item");
                Assert.True(anon.Shows("Not Logged In"), anon.Screen);
                anon.Tap("No Thanks");
                Assert.True(anon.Shows("No personal items added."), anon.Screen);
            }
        }
    }
}
