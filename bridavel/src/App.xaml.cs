/*
 * Application root holding the static state the whole app shares: the recipe catalogue keyed by
 * id, per-platform font names, AdMob identifiers and page references. Platform code must call Init
 * with the Parse, health and store-price services before constructing App, because the constructor
 * immediately asks ParseMethods whether a user is logged in. It then shows either the login modal
 * or the tabbed pages, and a "startApp" message repeats that decision later. Recipe helpers read
 * the catalogue loaded by setJsonData, attach favourite state and decide locking from the Free tag
 * and the user's purchases. The last helpers darken and restore a button's container background to
 * mimic a press.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;
using SegmentedControl.FormsPlugin.Abstractions;
using bridavel.Favorites;
using bridavel.Login;

namespace bridavel
{
    public partial class App : Application
    {
        #region MEMBER VARIABLES
        /// <summary>
        /// Static state shared by every page. App itself only resets UnZipping, InGrid and
        /// JustPurchased in the constructor and newTickerData in Init.
        /// </summary>
        public static bool bShowingLogin = false;
        /// <summary>
        /// Recipe catalogue keyed by recipe id. It stays null until setJsonData runs, so the
        /// helpers that read it must not be called before then.
        /// </summary>
        public static Dictionary<int, recipeItem> mainRecipes;
        /// <summary>
        /// setJsonData replaces this with a new empty list on every load.
        /// </summary>
        public static List<int> favouriteIds;
        public static bool newTickerData;
        public static bool InGrid;
        public static bool JustPurchased;
        public static bool UnZipping;
        public static bool launchPremium;
        public static String robotoRegularFont;
        public static String robotoLightFont;
        public static String robotoBoldFont;
        public static String fontawesomeSolid;
        public static String fontawesomeLight;
        public static String fontawesomeRegular;
        public static String fontawesomeBrands;
        /// <summary>
        /// Set in the constructor and used as the sender for the "onSleep" and "onResume" messages.
        /// </summary>
        public static App appReference;
        public static FavouritesTab favouritesTab;
        public static RecipeTab recipeTab;
        public static TodoList myShoppingTab { get; set; }
        public static CustomTabbedPage tabController;
        /// <summary>
        /// Assigned only by Init. The constructor, the "startApp" handler and the recipe helpers
        /// call it without a null check.
        /// </summary>
        public static IParseMethods ParseMethods { get; private set; }
        public static bridavel.HealthModule.IHealthMethods HealthMethods { get; private set; }
        public static IStorePrices StorePriceMethods { get; private set; }

        //Admob consts
        public static string admobIdAndroidBanner = "ca-app-pub-0000000000000000/0000000001";
        /// <summary>
        /// Android and iOS each get banner, Inter and app IDs. They are public static so they can
        /// be read without an App instance.
        /// </summary>
        public static string admobIdAndroidInter = "ca-app-pub-0000000000000000/0000000002";
        public static string admobIdAndroidAppId = "ca-app-pub-0000000000000000~0000000003";

        public static string admobIdIOSBanner = "ca-app-pub-0000000000000000/0000000004";
        public static string admobIdIOSInter = "ca-app-pub-0000000000000000/0000000005";
        public static string admobIdIOSAppId = "ca-app-pub-0000000000000000~0000000006";

        public static ParseLoginPage myLoginPage { get; set; }
        public static SignUpPage mySignUpPage { get; set; }
        #endregion

        #region INIT
        /// <summary>
        /// Runs after Init. It subscribes to "startApp" before choosing the first page, so a later
        /// message can still switch to the tabs.
        /// </summary>
        public App()
        {
            InitializeComponent();

            // FlowListView needs this one-time init before any page builds a flow list.
            DLToolkit.Forms.Controls.FlowListView.Init();

            appReference = this;
            UnZipping = false;
            InGrid = false;
            JustPurchased = false;
            SubscribeListeners();
            if (!ParseMethods.IsUserLoggedIn())
            {
                Console.WriteLine("Make login");
                promptLogin();
            }
            else
            {
                Console.WriteLine("Make app pages.");
                MakeAppPages();
            }
        }

        /// <summary>
        /// Registers the "startApp" handler. OnSleep removes it and OnResume adds it again, so only
        /// one subscription is active at a time.
        /// </summary>
        private void SubscribeListeners()
        {
            MessagingCenter.Subscribe<App>(this, "startApp", (sender) =>
            {
                // The login state is checked again here, so a "startApp" sent while signed out
                // returns to login instead of opening the tabs.
                if (!ParseMethods.IsUserLoggedIn())
                {
                    promptLogin();
                    return;
                }
                MakeAppPages();
            });
        }

        /// <summary>
        /// Replaces the whole MainPage, which discards any tab navigation.
        /// </summary>
        private void promptLogin()
        {
            Current.MainPage = new LoginToAppModal();
        }
        #endregion

        #region Init Words!
        /// <summary>
        /// Stores the platform services and picks font names for the running platform. This must be
        /// called before new App().
        /// </summary>
        public static void Init(IParseMethods parseMethods, bridavel.HealthModule.IHealthMethods healthMethods, IStorePrices storePriceMethods)
        {
            ParseMethods = parseMethods;
            HealthMethods = healthMethods;
            StorePriceMethods = storePriceMethods;

            newTickerData = false;

            //set platform specifics
            if (Device.RuntimePlatform == Device.iOS)
            {
                // On iOS the font is referenced by its family name.
                robotoRegularFont = "Roboto-Regular";
                robotoLightFont = "Roboto-Light";
                robotoBoldFont = "Roboto-Bold";
                fontawesomeSolid = "FontAwesome5Pro-Solid";
                fontawesomeLight = "FontAwesome5Pro-Light";
                fontawesomeRegular = "FontAwesome5Pro-Regular";
                fontawesomeBrands = "FontAwesome5Brands-Regular";
            }
            else if (Device.RuntimePlatform == Device.Android)
            {
                // On Android the "file.ttf#Family" form names both the bundled asset and the
                // family inside it.
                robotoRegularFont = "Roboto-Regular.ttf#Roboto-Regular";
                robotoLightFont = "Roboto-Light.ttf#Roboto-Light";
                robotoBoldFont = "Roboto-Bold.ttf#Roboto-Bold";
                fontawesomeSolid = "iconize-fontawesome-pro-solid.ttf#Font Awesome 5 Pro Solid";
                fontawesomeLight = "iconize-fontawesome-pro-light.ttf#FontAwesome5Pro-Light";
                fontawesomeRegular = "iconize-fontawesome-pro-regular.ttf#FontAwesome5Pro-Regular";
                fontawesomeBrands = "iconize-fontawesome-pro-brands.ttf#FontAwesome5ProBrands-Regular";
            }
            else
            {
                // Any other platform gets plain names with no file extension.
                robotoRegularFont = "Roboto-Regular";
                robotoLightFont = "Roboto-Light";
                robotoBoldFont = "Roboto-Bold";
                fontawesomeSolid = "iconize-fontawesome-pro-solid";
                fontawesomeLight = "iconize-fontawesome-pro-light";
                fontawesomeRegular = "iconize-fontawesome-pro-regular";
                fontawesomeBrands = "iconize-fontawesome-pro-brands";
            }
        }
        #endregion


        #region HELPERS
        // BRIDAVEL_SHOP_URL, when set, points the shop's server addresses at another host.
        public static string ShopAddress(string address)
        {
            string shop = System.Environment.GetEnvironmentVariable("BRIDAVEL_SHOP_URL");
            return string.IsNullOrEmpty(shop) ? address : shop.TrimEnd('/') + new System.Uri(address).PathAndQuery;
        }

        /// <summary>
        /// Returns the shared catalogue object itself, refreshing its bIsFav from ParseMethods on
        /// every call. An unknown id gives null.
        /// </summary>
        public static recipeItem getRecipe(int recipeId)
        {
            if(mainRecipes.ContainsKey(recipeId))
            {
                recipeItem ret = mainRecipes[recipeId];
                ret.bIsFav = ParseMethods.IsRecipeFavourite(ret.id);
                return ret;
            }

            return null;
        }

        /// <summary>
        /// Clears bIsFav on every recipe in the catalogue. getRecipe sets the flag again from
        /// ParseMethods the next time a recipe is fetched.
        /// </summary>
        public static void ResetFavs()
        {
            foreach(KeyValuePair<int, recipeItem> kp in mainRecipes)
            {
                kp.Value.bIsFav = false;
            }
        }

        /// <summary>
        /// A recipe is unlocked when its tags contain "Free", or when the user has a subscription,
        /// the Burble purchase or the Lean purchase. For example, a recipe tagged only "Vegan" is
        /// locked for a user with none of the three, and unlocked if any one of them is true.
        /// </summary>
        public static bool recipeLocked(recipeItem item)
        {
            bool is_free = item.tags.Contains("Free");

            if (!is_free)
            {
                // All three purchase checks run before any of them is tested, so each
                // locked-candidate recipe always costs three ParseMethods calls.
                bool purchasedBurble = ParseMethods.HasUserPurchasedBurble();

                bool purchasedLean = ParseMethods.HasUserPurchasedLean();

                bool doesUserHaveSub = ParseMethods.doesUserHaveSubscription();

                if (doesUserHaveSub)
                {
                    return false;
                }

                if (purchasedBurble)
                {
                    return false;
                }

                if(purchasedLean)
                {
                    return false;
                }

                return true;
            }

            return false;
        }

        /// <summary>
        /// Builds a fresh TabController as the root page each time, so tab state is rebuilt and not
        /// reused.
        /// </summary>
        public static void MakeAppPages()
        {
            TabController _tabController = new TabController();
            Current.MainPage = _tabController;
        }

        /// <summary>
        /// Reuses the existing dictionary when there is one by clearing it, so any code holding the
        /// mainRecipes reference sees the new data.
        /// </summary>
        public static void setJsonData(List<recipeItem> items)
        {
            if(mainRecipes != null)
            {
                mainRecipes.Clear();
            }
            else
            {
                mainRecipes = new Dictionary<int, recipeItem>();
            }

            foreach(recipeItem rItem in items)
            {
                // On iOS the image path gets an "images/" prefix, so "pasta.jpg" becomes
                // "images/pasta.jpg". The passed-in items are changed in place.
                if(Device.RuntimePlatform == Device.iOS)
                {
                    rItem.fullImage = String.Format("images/{0}", rItem.fullImage);
                }
                // Dictionary.Add throws ArgumentException if two items share an id.
                mainRecipes.Add(rItem.id, rItem);
            }

            favouriteIds = new List<int>();
        }

        /// <summary>
        /// Draws 10 ids independently, so the same recipe can appear more than once. It needs at
        /// least one recipe: with an empty catalogue, Next(0) returns 0 and ElementAt(0) throws.
        /// </summary>
        public static List<int> getHighlights()
        {
            List<int> retIds = new List<int>();
            Random rnd = new Random();
            for(int i = 0; i < 10; ++i)
            {
                int randomIndex = rnd.Next(mainRecipes.Count);
                // ElementAt walks the values in enumeration order, so each draw costs up to one
                // pass over the catalogue.
                int randomId = mainRecipes.Values.ElementAt(randomIndex).id;

                retIds.Add(randomId);
            }

            return retIds;
        }

        /// <summary>
        /// The tag string can list alternatives separated by '|', and a recipe counts once if it
        /// matches any of them. For example, "Vegan|Quick" counts a recipe tagged with both as 1,
        /// not 2. An empty string returns the full count.
        /// </summary>
        public static int numRecipesWithTags(string tag)
        {
            int ret = 0;
            if(tag == String.Empty)
            {
                return mainRecipes.Count;
            }

            string[] splitTags = tag.Split('|');

            foreach (KeyValuePair<int, recipeItem> kp in mainRecipes)
            {
                recipeItem rItem = kp.Value;

                bool recipeTagFound = false;
                foreach (string splitTag in splitTags)
                {
                    // recipeTagFound stops a second matching alternative from counting the same
                    // recipe again.
                    if(rItem.tags.Contains(splitTag) && !recipeTagFound)
                    {
                        ret = ret + 1;
                        recipeTagFound = true;
                    }
                }
            }

            return ret;
        }

        public static int numRecipesTotal()
        {
            return mainRecipes.Count;
        }

        #endregion


        #region LIFECYCLE

        protected override void OnStart()
        {
        }


        /// <summary>
        /// Drops the "startApp" handler while the app is in the background, then tells listeners
        /// the app is going to sleep.
        /// </summary>
        protected override void OnSleep()
        {

            MessagingCenter.Unsubscribe<App>(this, "startApp");
            MessagingCenter.Send(appReference, "onSleep");
        }

        /// <summary>
        /// refreshUser is queued on the main thread and not awaited here, so "onResume" is sent
        /// before the user refresh finishes.
        /// </summary>
        protected override void OnResume()
        {
            Device.BeginInvokeOnMainThread(async () =>
            {
                if (ParseMethods != null)
                {
                    await ParseMethods.refreshUser();
                }
            });

            MessagingCenter.Send(appReference, "onResume");

            // Restores the "startApp" handler that OnSleep removed.
            SubscribeListeners();
        }

        #endregion

        #region Fake button press effects
        /// <summary>
        /// For a Button inside a Grid inside a StackLayout, switches the StackLayout to a darker
        /// shade of a known colour. Colours not in the list stay unchanged. The sender must be a
        /// Button, or the cast throws.
        /// </summary>
        public static void FakeStackButtonPressed(object sender)
        {
            Element btnParent = ((Button)sender).Parent;
            if(btnParent is Grid)
            {
                Grid gridParent = (Grid)btnParent;
                Element stackParentElement = gridParent.Parent;
                if(stackParentElement is StackLayout)
                {
                    StackLayout stackParent = (StackLayout)stackParentElement;

                    if (stackParent.BackgroundColor == Color.FromHex("FF3D00"))
                    {
                        stackParent.BackgroundColor = Color.FromHex("C62828");
                    }
                    if (stackParent.BackgroundColor == Color.FromHex("FFFFFF"))
                    {
                        stackParent.BackgroundColor = Color.FromHex("FFA726");
                    }
                    else if (stackParent.BackgroundColor == Color.FromHex("00BFA5"))
                    {
                        stackParent.BackgroundColor = Color.FromHex("004D40");
                    }
                    else if (stackParent.BackgroundColor == Color.FromHex("455A64"))
                    {
                        stackParent.BackgroundColor = Color.FromHex("263238");
                    }
                    else if (stackParent.BackgroundColor == Color.FromHex("FF6F00"))
                    {
                        stackParent.BackgroundColor = Color.FromHex("FFA000");
                    }
                    else if (stackParent.BackgroundColor == Color.FromHex("039BE5"))
                    {
                        stackParent.BackgroundColor = Color.FromHex("1565C0");
                    }
                }
            }
        }

        /// <summary>
        /// Reverses FakeStackButtonPressed by mapping each pressed shade back to its original
        /// colour. Both tables must be kept in step.
        /// </summary>
        public static void FakeStackButtonReleased(object sender)
        {
            Element btnParent = ((Button)sender).Parent;
            if(btnParent is Grid)
            {
                Grid gridParent = (Grid)btnParent;
                Element stackParentElement = gridParent.Parent;
                if(stackParentElement is StackLayout)
                {
                    StackLayout stackParent = (StackLayout)stackParentElement;

                    if (stackParent.BackgroundColor == Color.FromHex("C62828"))
                    {
                        stackParent.BackgroundColor = Color.FromHex("FF3D00");
                    }
                    if (stackParent.BackgroundColor == Color.FromHex("FFA726"))
                    {
                        stackParent.BackgroundColor = Color.FromHex("FFFFFF");
                    }
                    else if (stackParent.BackgroundColor == Color.FromHex("004D40"))
                    {
                        stackParent.BackgroundColor = Color.FromHex("00BFA5");
                    }
                    else if (stackParent.BackgroundColor == Color.FromHex("263238"))
                    {
                        stackParent.BackgroundColor = Color.FromHex("455A64");
                    }
                    else if (stackParent.BackgroundColor == Color.FromHex("FFA000"))
                    {
                        stackParent.BackgroundColor = Color.FromHex("FF6F00");
                    }
                    else if (stackParent.BackgroundColor == Color.FromHex("1565C0"))
                    {
                        stackParent.BackgroundColor = Color.FromHex("039BE5");
                    }
                }
            }
        }


        /// <summary>
        /// Same idea as FakeStackButtonPressed, but it recolours the Grid that directly contains
        /// the Button.
        /// </summary>
        public static void FakeButtonPressed(object sender)
        {
            Element btnParent = ((Button)sender).Parent;
            if(btnParent is Grid)
            {
                Grid parent = (Grid)btnParent;
                if (parent.BackgroundColor == Color.FromHex("FFFFFF"))
                {
                    parent.BackgroundColor = Color.FromHex("FFA726");
                }
                else if (parent.BackgroundColor == Color.FromHex("00BFA5"))
                {
                    parent.BackgroundColor = Color.FromHex("004D40");
                }
                else if (parent.BackgroundColor == Color.FromHex("455A64"))
                {
                    parent.BackgroundColor = Color.FromHex("263238");
                }
                else if (parent.BackgroundColor == Color.FromHex("FF6F00"))
                {
                    parent.BackgroundColor = Color.FromHex("FFA000");
                }
                else if (parent.BackgroundColor == Color.FromHex("039BE5"))
                {
                    parent.BackgroundColor = Color.FromHex("1565C0");
                }
            }
        }

        /// <summary>
        /// Maps each pressed shade set by FakeButtonPressed back to its original colour. Any other
        /// colour is left as it is.
        /// </summary>
        public static void FakeButtonReleased(object sender)
        {
            Element btnParent = ((Button)sender).Parent;
            if(btnParent is Grid)
            {
                Grid parent = (Grid)btnParent;
                if (parent.BackgroundColor == Color.FromHex("FFA726"))
                {
                    parent.BackgroundColor = Color.FromHex("FFFFFF");
                }
                else if (parent.BackgroundColor == Color.FromHex("004D40"))
                {
                    parent.BackgroundColor = Color.FromHex("00BFA5");
                }
                else if (parent.BackgroundColor == Color.FromHex("263238"))
                {
                    parent.BackgroundColor = Color.FromHex("455A64");
                }
                else if (parent.BackgroundColor == Color.FromHex("FFA000"))
                {
                    parent.BackgroundColor = Color.FromHex("FF6F00");
                }
                else if (parent.BackgroundColor == Color.FromHex("1565C0"))
                {
                    parent.BackgroundColor = Color.FromHex("039BE5");
                }
            }
        }

        #endregion
    }
}
