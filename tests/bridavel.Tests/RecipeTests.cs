/*
 * Drives the app's Recipes tab through a DeviceSession, reading the screen as text lines and
 * tapping lines by the text they hold. The private helpers turn that screen into values a test can
 * compare: which known recipe titles are listed, what line sits just above a title, and the count
 * under a category tile. Each test opens its own session, most through SkipToTabs. Several tests
 * reopen a new session on the same DataDir to check what is kept over a restart. Expected titles
 * are sorted before comparing, so no assertion depends on the order the list shows them in.
 */
using System.Linq;
using Xunit;
using static bridavel.Tests.DeviceSession;

namespace bridavel.Tests
{
    /// <summary>The Recipes tab, categories, search, filters, the recipe view and favourites, driven through the device.</summary>
    public class RecipeTests
    {
        /// <summary>
        /// The six recipe titles the tests expect the app to list. The All Recipes tile counts
        /// exactly these six.
        /// </summary>
        const string Oats = "Banana Overnight Oats", Curry = "Chickpea and Spinach Curry", Chicken = "Garlic Chicken with Broccoli Rice",
            Pasta = "Tomato and Chickpea Pasta", Cod = "Lemon Baked Cod with Spinach", Scramble = "Spinach and Egg Scramble on Toast";
        /// <summary>
        /// Recipes() only recognises titles in this array, so a title missing from it is never
        /// reported as listed.
        /// </summary>
        static readonly string[] All = { Oats, Curry, Chicken, Pasta, Cod, Scramble };

        // ---- helpers: the screen as a user reads it ----

        /// <summary>Taps the k-th line (1-based) holding the text.</summary>
        internal static string TapNth(DeviceSession d, string text, int k)
        {
            // Contains, not an exact match, so a marker such as "[ tap area ]" or "[ image"
            // matches every line holding it. k picks among those lines in screen order, e.g. k = 2
            // is the second one down.
            var hits = d.Lines.Where(l => l.Contains(text)).ToList();
            // Fails with the whole screen in the message when fewer than k lines match, before
            // hits[k - 1] could go out of range.
            Assert.True(hits.Count >= k, "No line " + k + " holding \"" + text + "\":\n" + d.Screen);
            // Taps by the chosen line's number rather than by its text, so the k-th occurrence is
            // the one tapped and not the first.
            return d.Do("tap " + Number(hits[k - 1]));
        }

        /// <summary>The text of the line just above the first line reading exactly this text.</summary>
        static string Above(DeviceSession d, string text)
        {
            // Exact match on the line's Text, so a title that is only part of a longer line is not
            // found.
            var i = d.Lines.ToList().FindIndex(l => Text(l) == text);
            // i > 0 rather than i >= 0: the text must be present and must not be on the first
            // line, since nothing sits above it.
            Assert.True(i > 0, "No line \"" + text + "\":\n" + d.Screen);
            return Text(d.Lines[i - 1]);
        }

        /// <summary>Taps the nearest icon line above a recipe's title (its star, its info icon) in a recipe list.</summary>
        static string TapIconOf(DeviceSession d, string title, string icon)
        {
            // Read once into a list, so FindIndex and the upward walk below index the same lines.
            var lines = d.Lines.ToList();
            var i = lines.FindIndex(l => Text(l) == title);
            Assert.True(i > 0, "No recipe \"" + title + "\":\n" + d.Screen);
            // Walks upward from the title, one line at a time, to the nearest line whose text
            // starts with the icon name.
            while (--i >= 0 && !Text(lines[i]).StartsWith(icon)) { }
            // i ends at -1 when no line above the title starts with the icon.
            Assert.True(i >= 0, "No " + icon + " above \"" + title + "\":\n" + d.Screen);
            return d.Do("tap " + Number(lines[i]));
        }

        /// <summary>The recipe titles the screen lists.</summary>
        static string[] Recipes(DeviceSession d) => All.Where(t => d.Lines.Any(l => Text(l) == t)).OrderBy(t => t).ToArray();
        /// <summary>
        /// Recipes() filters All and then sorts, so it holds no duplicates. Sorted puts expected
        /// titles in the same order, e.g. Sorted(Pasta, Curry) gives { Curry, Pasta }, since
        /// "Chickpea…" sorts before "Tomato…".
        /// </summary>
        static string[] Sorted(params string[] titles) => titles.OrderBy(t => t).ToArray();

        /// <summary>The count shown under a category tile's name.</summary>
        static string Count(DeviceSession d, string tile)
        {
            // Finds the tile by its exact name and returns the line right after it, where the
            // count sits.
            var i = d.Lines.ToList().FindIndex(l => Text(l) == tile);
            // A tile on the first line is accepted here, unlike in Above, because only the
            // following line is read.
            Assert.True(i >= 0, "No tile \"" + tile + "\":\n" + d.Screen);
            return Text(d.Lines[i + 1]);
        }

        // ---- the Recipes tab home ----

        [Fact]
        public void RecipesTabShowsCategoryCountsAndStoriesThatOpenWhatTheyPoint()
        {
            using var d = new DeviceSession().SkipToTabs();
            // These are counts over the six titles, and a category with no recipes still shows
            // "0".
            Assert.Equal("6", Count(d, "All Recipes"));
            Assert.Equal("2", Count(d, "Free"));
            Assert.Equal("3", Count(d, "Vegetarian"));
            Assert.Equal("4", Count(d, "Dinner"));
            Assert.Equal("0", Count(d, "Soups"));
            Assert.True(d.Shows("Latest Stories") && d.Shows("New this week: Tomato and Chickpea Pasta"), d.Screen);
            // Nothing has been opened in this fresh session, so there is no Recently Viewed row
            // yet.
            Assert.False(d.Shows("Recently Viewed"), d.Screen);

            // The first story searches for "chickpea".
            d.Tap("ticker/images/1.jpg");
            Assert.True(d.Shows("== Search : chickpea (back) =="), d.Screen);
            Assert.Equal(Sorted(Curry, Pasta), Recipes(d));
            // Back returns to the Recipes home so the ticker can be advanced from there.
            d.Back();

            // The next story filters by Breakfast.
            d.Tap("[ > ]");
            // One [ > ] moves the ticker to its second story, whose image is tapped next.
            Assert.True(d.Shows("Quick breakfasts to start the day"), d.Screen);
            d.Tap("ticker/images/2.jpg");
            Assert.True(d.Shows("== Filtered Recipes (back) =="), d.Screen);
            Assert.Equal(Sorted(Oats, Scramble), Recipes(d));
            d.Back();

            // The last story opens its web page.
            d.Tap("[ > ]");
            // Two advances from the first story reach the third, which opens a web page instead of
            // a recipe list.
            d.Tap("ticker/images/3.jpg");
            Assert.True(d.Shows("Web page: https://www.recipesite.example/about/"), d.Screen);
        }

        [Fact]
        public void FirstRunHelpShowsOnceAndWhatsNewOncePerVersion()
        {
            // Carries the first session's data directory to the later sessions, so each restart
            // sees the settings the previous run stored.
            string dir;
            using (var d = new DeviceSession())
            {
                d.Tap("Skip for now");
                Assert.True(d.Shows("welcome to ZennoVex recipe app"), d.Screen);
                d.Tap("ExtraText: Next");
                Assert.True(d.Shows("Handy Tips"), d.Screen);
                d.Tap("ExtraText: Next");
                d.Tap("ExtraText: Done");
                Assert.True(d.Shows("[tab] Recipes (selected)"), d.Screen);
                dir = d.DataDir;
            }
            // On a second run over the same data the app goes straight to the tabs, with neither
            // the help nor What's New.
            using (var d = new DeviceSession(dir))
                Assert.True(d.Shows("[tab] Recipes (selected)") && !d.Shows("Whats New"), d.Screen);

            // A new version of the app: its what's-new flag is not yet stored.
            EditJson(dir, "settings.json", json =>
            {
                var s = json.AsObject();
                // Removing every key starting with whatsnew- makes the next run look like a new
                // version's first run. ToList copies the keys first, so the object is not changed
                // while it is being enumerated.
                foreach (var k in s.Select(kv => kv.Key).Where(k => k.StartsWith("whatsnew-")).ToList()) s.Remove(k);
            });
            using (var d = new DeviceSession(dir))
            {
                Assert.True(d.Shows("Whats New"), d.Screen);
                // Back dismisses it and leaves the Recipes tab selected.
                d.Back();
                Assert.True(d.Shows("[tab] Recipes (selected)"), d.Screen);
            }
            // The flag stored on the previous run keeps it hidden this time.
            using (var d = new DeviceSession(dir))
                Assert.False(d.Shows("Whats New"), d.Screen);
        }

        [Fact]
        public void PremiumBannerEveryThirdVisitAndPaceBannerUntilDismissed()
        {
            using var d = new DeviceSession().SkipToTabs();
            // One visit means leaving for Favourites and coming back. Any dialog that appears is
            // answered No Thanks so it cannot block later taps.
            void Visit()
            {
                d.Tap("[tab] Favourites");
                d.Tap("[tab] Recipes");
                if (d.Shows("-- dialog --")) d.Tap("No Thanks");   // the follow-us prompts after many visits
            }

            // Shown on the first visit, then on every third after it is dismissed.
            Assert.True(d.Shows("Go Premium"), d.Screen);
            // Upgrade leads to the purchase screen, Back returns to the banner, and X dismisses
            // it.
            d.Tap("Upgrade");
            Assert.True(d.Shows("Buy Monthly"), d.Screen);
            d.Back();
            d.Tap("X");
            Assert.False(d.Shows("Go Premium"), d.Screen);
            // Counting from the dismissal, visits one and two show no banner and the third shows
            // it again.
            Visit();
            Visit();
            Assert.False(d.Shows("Go Premium"), d.Screen);
            Visit();
            Assert.True(d.Shows("Go Premium"), d.Screen);
            d.Tap("X");

            // Once the tab has been visited more than ten times without the premium banner, the promo banner shows.
            for (var i = 0; i < 20 && !d.Shows("Get Pace To Race"); i++)
            {
                // The premium banner is dismissed whenever it returns, so only the other banner's
                // appearance ends the loop. If 20 visits go by without it, the assertion below
                // fails.
                Visit();
                if (d.Shows("Go Premium")) d.Tap("X");
            }
            Assert.True(d.Shows("Get Pace To Race"), d.Screen);
            d.Tap("X");
            Assert.False(d.Shows("Get Pace To Race"), d.Screen);
            // Once dismissed, it stays hidden for at least the next three visits.
            for (var i = 0; i < 3; i++)
            {
                Visit();
                Assert.False(d.Shows("Get Pace To Race"), d.Screen);
            }
        }

        // ---- a category and its layouts ----

        [Fact]
        public void CategoryListsItsRecipesAndKeepsTheChosenLayout()
        {
            string dir;
            using (var d = new DeviceSession().SkipToTabs())
            {
                d.Tap("Vegetarian");
                Assert.True(d.Shows("== Filtered Recipes (back) =="), d.Screen);
                Assert.Equal(Sorted(Oats, Pasta, Scramble), Recipes(d));
                // Each layout puts a different line directly above the title, and that line is how
                // the layout is told apart here.
                Assert.Equal("far-star", Above(d, Oats));      // grid: the icons over the picture, then the title
                // The first tap area on this screen cycles the layout: grid, then large, then
                // small, then back to grid.
                TapNth(d, "[ tap area ]", 1);
                Assert.Equal("fas-leaf", Above(d, Oats));      // large
                TapNth(d, "[ tap area ]", 1);
                Assert.Equal("New", Above(d, Oats));           // small: the title beside the picture
                // Changing the layout leaves the same three recipes listed.
                Assert.Equal(Sorted(Oats, Pasta, Scramble), Recipes(d));
                dir = d.DataDir;
            }
            // In a new session on the same data, All Recipes opens in the small layout chosen in
            // the Vegetarian list. So the choice is stored and shared across categories.
            using (var d = new DeviceSession(dir))
            {
                d.Tap("All Recipes");
                Assert.Equal(All.OrderBy(t => t), Recipes(d));
                Assert.Equal("New", Above(d, Oats));
                // One more tap from small wraps back round to grid.
                TapNth(d, "[ tap area ]", 1);
                Assert.Equal("far-star", Above(d, Oats));
            }
        }

        // ---- search ----

        [Fact]
        public void SearchByKeyboardAndButtonThenClear()
        {
            using var d = new DeviceSession().SkipToTabs();
            // On the Recipes home the first tap area opens the search popup.
            TapNth(d, "[ tap area ]", 1);
            Assert.True(d.Shows("-- popup --"), d.Screen);
            // Typing into the entry submits as the keyboard's search key does. "spinach" matches
            // three titles.
            d.Type("Entry: (Search)", "spinach");   // the keyboard's search key
            Assert.True(d.Shows("== Search : spinach (back) =="), d.Screen);
            Assert.Equal(Sorted(Cod, Curry, Scramble), Recipes(d));
            Assert.True(d.Shows("Clear Search"), d.Screen);

            // Again from the list: the popup holds the last term; the Search button searches it.
            TapNth(d, "[ tap area ]", 2);
            Assert.True(d.Shows("Entry: spinach"), d.Screen);
            d.Tap("ExtraText: Search");
            Assert.Equal(Sorted(Cod, Curry, Scramble), Recipes(d));

            // Clearing drops the term and shows the full list with the add-filter prompt.
            d.Tap("Clear Search");
            Assert.True(d.Shows("== All Recipes (back) =="), d.Screen);
            Assert.Equal(All.OrderBy(t => t), Recipes(d));
            Assert.True(d.Shows("Tap + to add filter"), d.Screen);
        }

        [Fact]
        public void SearchMatchesEveryWordAndAlternativeWords()
        {
            using var d = new DeviceSession().SkipToTabs();
            TapNth(d, "[ tap area ]", 1);
            // "fish" finds Cod although no title holds the word, so matching reaches beyond the
            // titles' own text.
            d.Type("Entry: (Search)", "fish");      // no title says fish; cod is one
            Assert.Equal(new[] { Cod }, Recipes(d));
            // From the results screen the search opener is the second tap area. Each Type names
            // the entry by the text it currently holds.
            TapNth(d, "[ tap area ]", 2);
            // "spinach" alone matches three recipes, but only the Scramble matches both "spinach"
            // and "egg".
            d.Type("Entry: fish", "spinach egg");   // both words must match
            Assert.Equal(new[] { Scramble }, Recipes(d));
            TapNth(d, "[ tap area ]", 2);
            d.Type("Entry: spinach egg", "zzz");
            // A term that matches nothing shows the empty message and lists no titles.
            Assert.True(d.Shows("No matching recipes found"), d.Screen);
            Assert.Empty(Recipes(d));

            // Cancel leaves the results as they are.
            TapNth(d, "[ tap area ]", 2);
            d.Tap("ExtraText: Cancel");
            Assert.True(d.Shows("== Search : zzz (back) =="), d.Screen);
        }

        // ---- filters ----

        [Fact]
        public void FilterCountsLiveAndAChipTapRemovesItsTag()
        {
            using var d = new DeviceSession().SkipToTabs();
            d.Tap("All Recipes");
            d.Tap("Tap + to add filter");
            // The total updates as tags are ticked: 6 with none, 2 with Vegan, and 0 with Vegan
            // and Breakfast.
            Assert.True(d.Shows("Total Filtered Recipes : 6"), d.Screen);
            d.TapAt("Vegan", -1);
            Assert.True(d.Shows("Total Filtered Recipes : 2"), d.Screen);
            d.TapAt("Breakfast", -1);
            Assert.True(d.Shows("Total Filtered Recipes : 0"), d.Screen);

            // No recipe has both: applying asks first.
            d.Tap("Apply Filter");
            // Applying a filter that matches nothing asks for confirmation first. Cancel keeps the
            // filter page open.
            Assert.True(d.Shows("Are You Sure?"), d.Screen);
            d.Tap("[ Cancel ]");
            d.TapAt("Breakfast", -1);
            // Swapping Breakfast for Dinner leaves Vegan plus Dinner, which two recipes match.
            d.TapAt("Dinner", -1);
            Assert.True(d.Shows("Total Filtered Recipes : 2"), d.Screen);
            d.Tap("Apply Filter");
            Assert.True(d.Shows("== Filtered Recipes (back) =="), d.Screen);
            Assert.Equal(Sorted(Curry, Pasta), Recipes(d));

            // The chips name the filters; tapping one removes it.
            Assert.Equal("Vegan", Text(d.Lines[d.Line("Dinner") - 2]));
            // The Vegan chip sits two lines above Dinner's. Tapping it leaves only Dinner: four
            // recipes, the same number the Dinner tile showed.
            d.Tap("Vegan");
            Assert.False(d.Shows("Vegan"), d.Screen);
            Assert.Equal(Sorted(Chicken, Cod, Curry, Pasta), Recipes(d));

            // With nothing ticked, Apply shows every recipe.
            d.Tap("Tap + to add filter");
            // The filter page still has Dinner ticked. Unticking it leaves no tag, and the total
            // then reads as all six.
            d.TapAt("Dinner", -1);
            Assert.True(d.Shows("All recipes selected : 6"), d.Screen);
            d.Tap("Apply Filter");
            Assert.Equal(Sorted(All), Recipes(d));
        }

        // ---- the recipe view ----

        [Fact]
        public void RecipeOpensWithItsSectionsImageVideoAndTagsAndJoinsRecents()
        {
            using var d = new DeviceSession().SkipToTabs();
            d.Tap("All Recipes");
            // The info icon above a title opens a popup listing the recipe's categories instead of
            // opening the recipe.
            TapIconOf(d, Oats, "fas-info-circle");
            Assert.True(d.Shows("-- popup --") && d.Shows("Recipe Categories") && d.Shows("Breakfast") && d.Shows("Snacks"), d.Screen);
            d.Tap("Close");

            d.Tap(Chicken);
            // For an anonymous user an advert comes before the recipe and must be closed first.
            d.Tap("CLOSE ADVERT");                                            // an anonymous user sees an advert first
            Assert.True(d.Shows("A quick one-pan dinner"), d.Screen);          // intro
            Assert.True(d.Shows("Obtetixnts for 2 servings"), d.Screen);      // obtetixnts
            Assert.True(d.Shows("Method"), d.Screen);                         // method
            Assert.True(d.Shows("Recipe Notes"), d.Screen);                   // tips
            Assert.True(d.Shows("Recipe by"), d.Screen);                      // outro
            // The expand icon shows the image in a popup with a Close button.
            d.Tap("fas-expand");
            Assert.True(d.Shows("-- popup --") && d.Shows("Close"), d.Screen);
            d.Tap("Close");
            // The video link opens a web page. The following taps leave that page and the recipe,
            // and Back returns to the Recipes home.
            d.Tap("Watch Recipe Video On YouTube");
            Assert.True(d.Shows("Web page: https://www.youtube.com/"), d.Screen);
            d.Tap("[ tap area ]");
            d.Tap("fas-chevron-left");
            d.Back();

            Assert.True(d.Shows("Recently Viewed"), d.Screen);
            // The recipe just viewed is reached from the Recently Viewed row, again behind an
            // advert.
            d.TapAt("Recently Viewed", 1);
            d.Tap("CLOSE ADVERT");
            Assert.True(d.Shows("A quick one-pan dinner"), d.Screen);
        }

        [Fact]
        public void LockedRecipeAsksToGoPremium()
        {
            using var d = new DeviceSession().SkipToTabs();
            d.Tap("All Recipes");
            // A locked recipe has the lock icon directly above its title, and a free one does not.
            Assert.Equal("fas-lock", Above(d, Curry));
            Assert.NotEqual("fas-lock", Above(d, Oats));
            d.Tap(Curry);
            Assert.True(d.Shows("Recipe Locked"), d.Screen);
            // No Thanks returns to the list, while Yes Please leads to the purchase screen.
            d.Tap("No Thanks");
            Assert.True(d.Shows("== All Recipes (back) =="), d.Screen);
            d.Tap(Curry);
            d.Tap("Yes Please");
            Assert.True(d.Shows("Buy Monthly"), d.Screen);
        }

        // ---- favourites ----

        [Fact]
        public void FavouritesStarredFromListAndRecipeShowInTheirTab()
        {
            using var d = SignedUp();   // favourites need an account
            d.Tap("All Recipes");
            // Starring from the list switches the outline star to the solid one in place.
            TapIconOf(d, Oats, "far-star");
            Assert.Equal("fas-star", Above(d, Oats));
            d.Tap(Chicken);
            // On the recipe view the star is toggled on the page itself, and the chevron returns
            // to the list.
            d.Tap("far-star");
            Assert.True(d.Shows("fas-star"), d.Screen);
            d.Tap("fas-chevron-left");

            d.Tap("[tab] Favourites");
            // Stars set from the list and from the recipe view both show in the Favourites tab.
            Assert.Equal(Sorted(Oats, Chicken), Recipes(d));

            // Unstar from the recipe view.
            d.Tap(Chicken);
            d.Tap("fas-star");
            d.Tap("fas-chevron-left");
            Assert.Equal(new[] { Oats }, Recipes(d));

            // Change layout: grid, then large.
            Assert.Equal("fas-star", Above(d, Oats));
            TapNth(d, "[ image", 1);
            Assert.Equal("fas-leaf", Above(d, Oats));

            // Kept after a restart; clear all empties the list.
            var dir = d.DataDir;
            // Disposed here rather than at the end of the method, so the first session is closed
            // before a second one opens the same data directory.
            d.Dispose();
            using var again = new DeviceSession(dir);
            again.Tap("[tab] Favourites");
            Assert.Equal(new[] { Oats }, Recipes(again));
            // The layout chosen in Favourites is also kept over the restart.
            Assert.Equal("fas-leaf", Above(again, Oats));
            // The second image line clears all favourites once OK confirms it.
            TapNth(again, "[ image", 2);
            again.Tap("[ OK ]");
            Assert.True(again.Shows("Favourites Cleared"), again.Screen);
            Assert.Empty(Recipes(again));
            Assert.True(again.Shows("Create favourites by tapping on the star icon"), again.Screen);
        }

        [Fact]
        public void AnonymousUserIsAskedToLogInToStar()
        {
            using var d = new DeviceSession().SkipToTabs();
            d.Tap("All Recipes");
            TapIconOf(d, Oats, "far-star");
            // Starring without an account asks the user to log in. No Thanks leaves the star
            // unset.
            Assert.True(d.Shows("Not Logged In"), d.Screen);
            d.Tap("No Thanks");
            Assert.Equal("far-star", Above(d, Oats));
            d.Tap(Oats);
            d.Tap("CLOSE ADVERT");
            d.Tap("far-star");
            // Accepting from the recipe view leads to the account screen.
            d.Tap("Yes Please!");
            Assert.True(d.Shows("Existing Users"), d.Screen);
        }
    }
}
