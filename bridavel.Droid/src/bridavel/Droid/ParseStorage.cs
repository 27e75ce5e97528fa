/*
 * Keeps the signed-in user's app data in step across three places: local settings, in-memory
 * dictionaries, and a Firebase Realtime Database tree where every branch sits under the user's
 * Uid. The data covers favourites, serving counts, edited ingredient amounts, the shopping list,
 * recents, free-use counters, and purchase and subscription state. Setters write the local copy
 * and then the database child, while listeners attached after sign-in push database changes back
 * through the Handle methods, which refill the dictionaries and notify pages through
 * MessagingCenter. The single instance behind Default receives every listener callback, so all
 * callbacks share its state. Stored store receipts are re-checked over HTTP to extend or clear the
 * subscription end date, and ticker content from Firebase Storage is cached to a local file.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using ServiceStack.Text;
using bridavel.Favorites;
using bridavel.Extras;

using Xamarin.Forms;
using Xamarin.Essentials;
using Firebase.Auth;
using Firebase.Database;
using Android.Runtime;
using Firebase.Storage;
using Android.Util;
using Android.Content.Res;
using Java.Util;
using Java.Lang;
using Android.OS;
using Crashlytics = Com.Crashlytics.Android.Crashlytics;
using static bridavel.Extras.CookSettings;
using Android.Content;
using System.IO;
using System.Text;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json;

namespace bridavel.Droid
{
    public class ParseStorage : Java.Lang.Object, IParseMethods, Android.Gms.Tasks.IOnSuccessListener, Android.Gms.Tasks.IOnFailureListener
    {
        /// <summary>
        /// One recipe's edited ingredient amounts, keyed by ingredient id. The metric and USA
        /// caches each hold one of these per recipe id. StoreRecipeObtetixnts builds it from the
        /// caller's dictionary, and HandleRecipeEdit builds it from a database snapshot.
        /// </summary>
        public class editedServings {
            public Dictionary<int, double> recipeValues;
        }

        bool handleLoginAuth;
        /// <summary>
        /// Result slot for the auth methods. It is cleared to null before each Firebase auth call
        /// and set to the exception message when the call throws, so the methods return null on
        /// success and the error text on failure. AuthStateChanged also resets it to null whenever
        /// the auth state changes.
        /// </summary>
        string loginResultString;
        /// <summary>
        /// Shared slot filled by OnSuccess and OnFailure for Firebase Storage download-URL
        /// requests: null means the request is still pending, empty means it failed, and anything
        /// else is the URL. getTickerData and getTickerImages reset it to null, start one request
        /// and poll it, so each request is waited on before the next one starts.
        /// </summary>
        string downloadURL;
        /// <summary>
        /// Serving counts keyed by the recipe id's string form, as written by storeNumServings and
        /// HandleServingSnapshot; numServingsForRecipe falls back to its default for recipes
        /// missing here. favouritesDictionary uses the same string keys, which clearAllFavourites
        /// turns back into ints.
        /// </summary>
        Dictionary<string, double> numServingsDictionary;
        Dictionary<string, bool> favouritesDictionary;
        /// <summary>
        /// Edited ingredient amounts per recipe id, one cache for each unit system. Methods taking
        /// foodUnits pick the metric cache for 0 and the USA cache for any other value.
        /// </summary>
        Dictionary<int, editedServings> servingsMetricDictionary;
        Dictionary<int, editedServings> servingsUSADictionary;
        Dictionary<string, TodoItem> shoppingList;

        /// <summary>
        /// Guard so at most one subscription verification runs. It is set before
        /// VerifySubscriptions starts and cleared when that finishes or returns early, or by
        /// DailySubscriptionCheck when no check is due.
        /// </summary>
        bool bCheckingSubState;
        /// <summary>
        /// Guard against overlapping ticker refreshes in getTickerItems. It is set while a fetch is
        /// in progress and cleared when the fetch ends or when no refresh is due.
        /// </summary>
        bool bRefreshingTicker;
        /// <summary>
        /// Assigned in the constructor's background task, so getStorageRootNode needs that task to
        /// have run first.
        /// </summary>
        FirebaseStorage storage;

        /// <summary>
        /// Each listener field is null while no listener of that kind is attached. The setup
        /// methods attach one only when the field is null, and the remove methods detach it and
        /// null the field, so calling setupListeners after every sign-in does not stack duplicate
        /// listeners.
        /// </summary>
        FavouritesEventChangedListener favsEventChangedListener = null;
        ServingsEventChangedListener servsEventChangedListener = null;
        UserEventChangedListener userEventChangedListener = null;
        ObtetixntsMetricEventChangedListener obtetixntsMetricChangedListener = null;
        ObtetixntsUSAEventChangedListener obtetixntsUSAChangedListener = null;
        ShoppingEventChangedListener shoppingListListener = null;

        /// <summary>
        /// Each id serves twice: as the local settings key and as the child name under the user's
        /// database node, which HandleUserValueChange matches to copy values back. Changing one of
        /// these strings changes both places and leaves data stored under the old name unread.
        /// </summary>
        string freeEditId = "freeEditRecipe";
        string freeAddShoppingId = "freeAddShopping";
        string globalFoodUnitsId = "globalFoodUnits";
        string newRecentsId = "newRecentFoodItems";
        string burbleRecentsId = "recentFoodItems";
        string leanRecentsId = "leanRecentFoodItems";
        string purchaseBurbleId = "purchasedBurbleProduct";
        string purchaseLeanId = "purchasedLeanProduct";
        string subscriptionDateId = "subscriptionDate";
        string storePurchasedId = "storePurchasedFrom";
        string iTunesSignedId = "iTunesSignedData";
        string emailSubscribedId = "emailSubscribed";
        string playSignedDataId = "playSignedData";
        string playSignatureId = "playSignature";
        string playProductId = "playProductId";
        string playTransactionId = "playTransactionId";
        string dateCheckId = "dateCheckId";
        string tickerDateId = "tickerDate";
        string numSubscriptionChecks = "numSubscriptionChecks";
        string discountCodeId = "discountCode";
        string numberOfMonthsPurchasedId = "numberOfMonthsPurchased";

        /// <summary>
        /// Kept in Xamarin.Essentials Preferences, while the other settings below go through
        /// AppSettings. HandleUserValueChange overwrites it from the user node.
        /// </summary>
        private string discountCode
        {
            get { return Preferences.Get(discountCodeId, string.Empty); }
            set { Preferences.Set(discountCodeId, value); }
        }

        /// <summary>
        /// Number of background subscription checks started by CheckSubscriptionState.
        /// doesUserHaveSubscription starts no more once it reaches 10, and setSubscriptionEndDate
        /// puts it back to 0.
        /// </summary>
        private int numSubscriptionCheckTests
        {
            get { return AppSettings.GetValueOrDefault(numSubscriptionChecks, 0); }
            set { AppSettings.AddOrUpdateValue(numSubscriptionChecks, value); }
        }

        /// <summary>
        /// Day of the last ticker fetch as yyyy-MM-dd. It is empty until the first fetch, and
        /// resetTicker backdates it to force a refresh.
        /// </summary>
        private string tickerDateString
        {
            get { return AppSettings.GetValueOrDefault(tickerDateId, string.Empty); }
            set { AppSettings.AddOrUpdateValue(tickerDateId, value); }
        }

        /// <summary>
        /// Day of the last daily subscription check as yyyy-MM-dd, read and written only by
        /// DailySubscriptionCheck.
        /// </summary>
        private string dateCheckString
        {
            get { return AppSettings.GetValueOrDefault(dateCheckId, string.Empty); }
            set { AppSettings.AddOrUpdateValue(dateCheckId, value); }
        }

        /// <summary>
        /// Subscription end day as yyyy-MM-dd. An empty value, or any value under 4 characters,
        /// means no subscription; DailySubscriptionCheck and doesUserHaveSubscription both test for
        /// this before parsing.
        /// </summary>
        private string subscriptionDateString
        {
            get { return AppSettings.GetValueOrDefault(subscriptionDateId, string.Empty); }
            set { AppSettings.AddOrUpdateValue(subscriptionDateId, value); }
        }

        /// <summary>
        /// Local copy of the one-off purchase flag. UserPurchasedBurble writes only to the
        /// database, so this value changes when the user listener delivers the new node to
        /// HandleUserValueChange.
        /// </summary>
        public bool bPurchaseBurble
        {
            get { return AppSettings.GetValueOrDefault(purchaseBurbleId, false); }
            set { AppSettings.AddOrUpdateValue(purchaseBurbleId, value); }
        }

        /// <summary>
        /// Same arrangement as bPurchaseBurble: HandleUserValueChange sets it from the database,
        /// while UserPurchasedLean writes only remotely.
        /// </summary>
        public bool bPurchaseLean
        {
            get { return AppSettings.GetValueOrDefault(purchaseLeanId, false); }
            set { AppSettings.AddOrUpdateValue(purchaseLeanId, value); }
        }

        /// <summary>
        /// Older per-product recents strings. getRecentsString reads this one and the lean one
        /// below only while newRecentsString is empty.
        /// </summary>
        private string burbleRecentsString
        {
            get { return AppSettings.GetValueOrDefault(burbleRecentsId, string.Empty); }
            set { AppSettings.AddOrUpdateValue(burbleRecentsId, value); }
        }

        private string newRecentsString
        {
            get { return AppSettings.GetValueOrDefault(newRecentsId, string.Empty); }
            set { AppSettings.AddOrUpdateValue(newRecentsId, value); }
        }

        private string leanRecentsString
        {
            get { return AppSettings.GetValueOrDefault(leanRecentsId, string.Empty); }
            set { AppSettings.AddOrUpdateValue(leanRecentsId, value); }
        }

        /// <summary>
        /// Local copy of the email-subscription choice. setUserEmailSubscribedState writes only to
        /// the database, so this copy updates through HandleUserValueChange.
        /// </summary>
        public bool bEmailSubscribed
        {
            get { return AppSettings.GetValueOrDefault(emailSubscribedId, false); }
            set { AppSettings.AddOrUpdateValue(emailSubscribedId, value); }
        }

        /// <summary>
        /// The free-use counters, and globalFoodUnits below, read as 0 when their key has never
        /// been set.
        /// </summary>
        private int freeEditRecipe
        {
            get { return AppSettings.GetValueOrDefault(freeEditId, 0); }
            set { AppSettings.AddOrUpdateValue(freeEditId, value); }
        }

        private int freeAddShopping
        {
            get { return AppSettings.GetValueOrDefault(freeAddShoppingId, 0); }
            set { AppSettings.AddOrUpdateValue(freeAddShoppingId, value); }
        }

        private int globalFoodUnits
        {
            get { return AppSettings.GetValueOrDefault(globalFoodUnitsId, 0); }
            set { AppSettings.AddOrUpdateValue(globalFoodUnitsId, value); }
        }

        private int numberOfMonthsPurchased
        {
            get { return AppSettings.GetValueOrDefault(numberOfMonthsPurchasedId, 0); }
            set { AppSettings.AddOrUpdateValue(numberOfMonthsPurchasedId, value); }
        }

        private string storePurchasedFromSaved
        {
            get { return AppSettings.GetValueOrDefault(storePurchasedId, string.Empty); }
            set { AppSettings.AddOrUpdateValue(storePurchasedId, value); }
        }

        /// <summary>
        /// The receipt and purchase strings default to "None" rather than empty;
        /// VerifySubscriptions treats "None" and empty alike as no stored value.
        /// </summary>
        private string iTunesSignedDataSaved
        {
            get { return AppSettings.GetValueOrDefault(iTunesSignedId, "None"); }
            set { AppSettings.AddOrUpdateValue(iTunesSignedId, value); }
        }

        private string playSignedDataSaved
        {
            get { return AppSettings.GetValueOrDefault(playSignedDataId, "None"); }
            set { AppSettings.AddOrUpdateValue(playSignedDataId, value); }
        }

        private string playSignatureSaved
        {
            get { return AppSettings.GetValueOrDefault(playSignatureId, "None"); }
            set { AppSettings.AddOrUpdateValue(playSignatureId, value); }
        }

        private string playProductSaved
        {
            get { return AppSettings.GetValueOrDefault(playProductId, "None"); }
            set { AppSettings.AddOrUpdateValue(playProductId, value); }
        }

        private string playTransactionSaved
        {
            get { return AppSettings.GetValueOrDefault(playTransactionId, "None"); }
            set { AppSettings.AddOrUpdateValue(playTransactionId, value); }
        }

        private int getNumberOfMonthsPurchased()
        {
            return numberOfMonthsPurchased;
        }

        /// <summary>
        /// Pattern shared by the set methods here: update the local setting, then write the same
        /// key under users/{uid}. getUserRootNode reads CurrentUser.Uid, so calling any of them
        /// with nobody signed in throws a NullReferenceException after the local value has already
        /// changed.
        /// </summary>
        private void setNumberOfMonthsPurchased(int newValue)
        {
            numberOfMonthsPurchased = newValue;

            DatabaseReference userNode = getUserRootNode();
            userNode.Child(numberOfMonthsPurchasedId).SetValue(newValue);
        }

        private string getPlayProductSaved()
        {
            return playProductSaved;
        }

        /// <summary>
        /// Same local-then-remote write as the setters, stored under the user node's discount code
        /// child, which HandleUserValueChange copies back.
        /// </summary>
        public void saveDiscountCode(string passedDiscount)
        {
            discountCode = passedDiscount;

            DatabaseReference userNode = getUserRootNode();
            userNode.Child(discountCodeId).SetValue(passedDiscount);
        }

        private void setPlayProductSaved(string newValue)
        {
            playProductSaved = newValue;

            DatabaseReference userNode = getUserRootNode();
            userNode.Child(playProductId).SetValue(newValue);
        }

        private string getPlayTransaction()
        {
            return playTransactionSaved;
        }

        private void setPlayTransaction(string newValue)
        {
            playTransactionSaved = newValue;

            DatabaseReference userNode = getUserRootNode();
            userNode.Child(playTransactionId).SetValue(newValue);
        }

        private string getStorePurchasedFrom()
        {
            return storePurchasedFromSaved;
        }

        private void setStorePurchasedFrom(string newValue)
        {
            storePurchasedFromSaved = newValue;

            DatabaseReference userNode = getUserRootNode();
            userNode.Child(storePurchasedId).SetValue(newValue);
        }

        private string getItunesSignedData()
        {
            return iTunesSignedDataSaved;
        }

        private void setITunesSignedData(string newValue)
        {
            iTunesSignedDataSaved = newValue;

            DatabaseReference userNode = getUserRootNode();
            userNode.Child(iTunesSignedId).SetValue(newValue);
        }

        private string getPlaySignedData()
        {
            return playSignedDataSaved;
        }

        private void setPlaySignedData(string newValue)
        {
            playSignedDataSaved = newValue;

            DatabaseReference userNode = getUserRootNode();
            userNode.Child(playSignedDataId).SetValue(newValue);
        }

        private string getPlaySignature()
        {
            return playSignatureSaved;
        }

        private void setPlaySignature(string newValue)
        {
            playSignatureSaved = newValue;

            DatabaseReference userNode = getUserRootNode();
            userNode.Child(playSignatureId).SetValue(newValue);
        }

        /// <summary>
        /// The one instance, created when the type is first used. The constructor is protected and
        /// the nested listener classes call back through Default, so every database event lands on
        /// this object's dictionaries and settings.
        /// </summary>
        private static readonly ParseStorage parseInstance = new ParseStorage();

        public static ParseStorage Default
        {
            get
            {
                return parseInstance;
            }
        }

        /// <summary>
        /// Sends an analytics event with no parameters. The null-conditional skips it while
        /// MainActivity.firebaseAnalytics is unset, and any exception is written to the console, so
        /// the listener OnCancelled handlers that call this are not interrupted by logging.
        /// </summary>
        public void LogEvent(string message)
        {
            try
            {
                MainActivity.firebaseAnalytics?.LogEvent(message, null);
            }
            catch (System.Exception ex)
            {
                System.Console.Write(ex.ToString());
            }
        }

        /// <summary>
        /// The dictionaries are created synchronously so lookups work at once, returning defaults
        /// until data arrives. Firebase setup runs on a thread-pool task after Task.Yield; until it
        /// runs, storage is null, no listeners are attached, and AuthStateChanged is not yet
        /// subscribed.
        /// </summary>
        protected ParseStorage()
        {
            numServingsDictionary = new Dictionary<string, double>();
            favouritesDictionary = new Dictionary<string, bool>();
            servingsMetricDictionary = new Dictionary<int, editedServings>();
            servingsUSADictionary = new Dictionary<int, editedServings>();
            shoppingList = new Dictionary<string, TodoItem>();

            Task.Run(async () =>
            {
            await Task.Yield();

            storage = FirebaseStorage.Instance;
            bCheckingSubState = false;
            bRefreshingTicker = false;

                // Covers a user still signed in from an earlier session; for a fresh sign-in, the
                // login and sign-up methods call setupListeners themselves.
                if (IsUserLoggedIn() == true)
                {
                    setupListeners();
                }

                FirebaseAuth.Instance.AuthState += AuthStateChanged;

            });
        }

        /// <summary>
        /// Attaches the user, servings, favourites, recipe-edit and shopping listeners. Each setup
        /// method returns early when its listener already exists, so repeated calls attach nothing
        /// new.
        /// </summary>
        void setupListeners()
        {
            setupUserListener();
            setupServingsListener();
            setupFavouritesListener();
            setupRecipeEditListener();
            setupShoppingListener();
        }

        /// <summary>
        /// Updates both the favourites cache and the recipe object's flag, so App.mainRecipes must
        /// hold an entry for recipeId. Both the local setter and the database listener go through
        /// here.
        /// </summary>
        private void setFavInternal(int recipeId, bool bIsFav)
        {
            favouritesDictionary[recipeId.ToString()] = bIsFav;
            App.mainRecipes[recipeId].bIsFav = bIsFav;
        }

        /// <summary>
        /// Writes the state as the string "true" or "false", which HandleFavouriteSnapshot compares
        /// against "true". The local update comes first, so IsRecipeFavourite reflects the change
        /// before the database echoes it back through the child listener.
        /// </summary>
        public void setRecipeFavourite(int recipeId, bool isFav)
        {
            setFavInternal(recipeId, isFav);

                DatabaseReference favNode = getFavouritesRootNode();

                string stateStr = "false";

                if (isFav)
                {
                    stateStr = "true";
                }

                favNode.Child(recipeId.ToString()).SetValue(stateStr);
        }

        /// <summary>
        /// Recipes never marked either way count as not favourite.
        /// </summary>
        public bool IsRecipeFavourite(int recipeId)
        {
            if (favouritesDictionary.ContainsKey(recipeId.ToString()))
            {
                bool isFav = favouritesDictionary[recipeId.ToString()];
                return isFav;
            }
            else
                return false;
        }

        /// <summary>
        /// The count is written as a double under servings/{uid}/{recipeId}; the servings listener
        /// then stores the same value in the cache again.
        /// </summary>
        public void storeNumServings(int recipeId, double servings)
        {
            numServingsDictionary[recipeId.ToString()] = servings;

            DatabaseReference servingsNode = getServingsRootNode();
            servingsNode.Child(recipeId.ToString()).SetValue(servings);
        }

        /// <summary>
        /// Returns the stored count or the caller's default. For a recipe never adjusted,
        /// numServingsForRecipe(12, 4) gives 4; after storeNumServings(12, 6), it gives 6.
        /// </summary>
        public double numServingsForRecipe(int recipeId, double defaultValue)
        {
            if (numServingsDictionary.ContainsKey(recipeId.ToString()))
            {
                double servings = numServingsDictionary[recipeId.ToString()];
                return servings;
            }
            else
                return defaultValue;
        }

        /// <summary>
        /// Prefers the current recents string. While that is empty, the two older strings are used
        /// only when longer than one character. Both present gives them joined by a pipe: "3,8" and
        /// "5,9" give "3,8|5,9". One present with the other empty gives that one alone; otherwise
        /// the result is empty.
        /// </summary>
        public string getRecentsString()
        {
            if ((newRecentsString == null) || (newRecentsString.Length < 1))
            {
                if ((burbleRecentsString.Length > 1) && (leanRecentsString.Length > 1))
                {
                    return string.Format("{0}|{1}", burbleRecentsString, leanRecentsString);
                }
                else if ((burbleRecentsString.Length > 1) && (leanRecentsString.Length < 1))
                {
                    return burbleRecentsString;
                }
                else if ((leanRecentsString.Length > 1) && (burbleRecentsString.Length < 1))
                {
                    return leanRecentsString;
                }
                else
                    return string.Empty;
            }
            else
            {
                return newRecentsString;
            }
        }

        /// <summary>
        /// Writes only the current recents key, so once it holds text, getRecentsString stops
        /// reading the two older strings.
        /// </summary>
        public void setRecentsString(string newValue)
        {
            newRecentsString = newValue;

            DatabaseReference userNode = getUserRootNode();
            userNode.Child(newRecentsId).SetValue(newValue);
        }

        public int getFreeEditRecipe()
        {
            return freeEditRecipe;
        }

        public void setFreeEditRecipe(int newValue)
        {
            freeEditRecipe = newValue;

            DatabaseReference userNode = getUserRootNode();
            userNode.Child(freeEditId).SetValue(newValue);
        }

        public int getFreeShoppingList()
        {
            return freeAddShopping;
        }

        public void setFreeShoppingList(int newValue)
        {
            freeAddShopping = newValue;

            DatabaseReference userNode = getUserRootNode();
            userNode.Child(freeAddShoppingId).SetValue(newValue);
        }

        public int getGlobalFoodUnits()
        {
            return globalFoodUnits;
        }

        public void setGlobalFoodUnits(int newValue)
        {
            globalFoodUnits = newValue;

            DatabaseReference userNode = getUserRootNode();
            userNode.Child(globalFoodUnitsId).SetValue(newValue);
        }

        /// <summary>
        /// Sends the reset email to the lowercased address, matching how sign-up and sign-in
        /// lowercase it. Returns a fixed confirmation on success and the exception message on
        /// failure; if loginResultString is non-null after the await, that value is returned
        /// instead of the confirmation.
        /// </summary>
        public async Task<string> ForgotPassword(string emailaddress)
        {
            try
            {
                handleLoginAuth = false;
                loginResultString = null;

                await FirebaseAuth.Instance.SendPasswordResetEmailAsync(emailaddress.ToLower());

                handleLoginAuth = true;

                if (loginResultString == null)
                {
                    await Task.Delay(1);
                    return "Reset Password Email Sent";
                }
                else
                {
                    return loginResultString;
                }

            }
            catch (System.Exception ex)
            {
                System.Console.Error.WriteLine("ERROR {0}", ex.Message);
                loginResultString = ex.Message;
                return ex.Message;
            }
        }

        /// <summary>
        /// Creates the account, then writes the full default user record, attaches listeners and
        /// sends a verification email to the new user. Returns null on success or the exception
        /// message on failure; a failure in the record writes or the listener setup also lands in
        /// the catch and is returned as text.
        /// </summary>
        public async Task<string> SignUpUserAsync(User passedUser)
        {
            handleLoginAuth = false;
            loginResultString = null;

            try
            {
                await FirebaseAuth.Instance.CreateUserWithEmailAndPasswordAsync(passedUser.Email.ToLower(), passedUser.Password);

                if (loginResultString == null)
                {
                    // The keys and values arrays pair by index: purchaseLeanId gets the passed
                    // user's purchasedLeanProduct, purchaseBurbleId its purchasedBurbleProduct,
                    // and so on. The counters start at 0 and the strings empty. Both arrays must
                    // keep the same length and order; HandleUserValueChange writes the same keys
                    // when it finds an empty node.
                    string[] keysArray = { purchaseLeanId, purchaseBurbleId, emailSubscribedId, subscriptionDateId, freeEditId, freeAddShoppingId, globalFoodUnitsId, burbleRecentsId, leanRecentsId, storePurchasedId, iTunesSignedId, newRecentsId };

                    Java.Lang.Object[] valuesArray = { passedUser.purchasedLeanProduct, passedUser.purchasedBurbleProduct, passedUser.emailSubscribed, passedUser.subscriptionDate, 0, 0, 0, string.Empty, string.Empty, string.Empty, string.Empty, string.Empty };

                    DatabaseReference userNode = getUserRootNode();

                    for (int n = 0; n < keysArray.Length; n++)
                    {
                        userNode.Child(keysArray[n]).SetValue(valuesArray[n]);
                    }

                    setupListeners();

                    FirebaseUser user = FirebaseAuth.Instance.CurrentUser;
                    // CurrentUser here is the account just created, so the verification email goes
                    // to the new address.
                    user.SendEmailVerification();
                }

                return loginResultString;

            }
            catch (System.Exception ex)
            {
                System.Console.Error.WriteLine("ERROR {0}", ex.Message);
                loginResultString = ex.Message;
                return ex.Message;
            }

        }

        /// <summary>
        /// Subscribed in the constructor; every auth state change resets the pending result to
        /// null.
        /// </summary>
        public void AuthStateChanged(object sender, FirebaseAuth.AuthStateEventArgs e)
        {
            loginResultString = null;

            handleLoginAuth = true;
        }

        /// <summary>
        /// The ids are copied out first because setRecipeFavourite writes into
        /// favouritesDictionary, so the dictionary is not written while it is being enumerated.
        /// Every key was produced by int.ToString, so Convert.ToInt32 turns it back into the same
        /// id. Each recipe is then set to false locally and in the database rather than removed.
        /// </summary>
        public void clearAllFavourites()
        {
            List<int> recipeIds = new List<int>();

            foreach (KeyValuePair<string, bool> kvp in favouritesDictionary)
            {
                string keyString = kvp.Key;
                int keyInt = Convert.ToInt32(keyString);
                recipeIds.Add(keyInt);
            }

            foreach (int keyInt in recipeIds)
            {
                setRecipeFavourite(keyInt, false);
            }
        }

        /// <summary>
        /// Signed-out users read as not subscribed, whatever the cached setting says.
        /// </summary>
        public bool UserEmailSubscribedState()
        {
            if (!(IsUserLoggedIn()))
            {
                return false;
            }
            return bEmailSubscribed;
        }

        /// <summary>
        /// Returns null on success or the exception message. With nobody signed in, the call on the
        /// null user throws inside the try, so that message is returned too.
        /// </summary>
        public async Task<string> ChangeEmailAddress(string newEmail)
        {
            FirebaseUser user = FirebaseAuth.Instance.CurrentUser;

            try
            {
                await user.UpdateEmailAsync(newEmail);
                return null;
            }
            catch (System.Exception ex)
            {
                System.Console.Error.WriteLine("ERROR {0}", ex.Message);
                return ex.Message;
            }
        }

        /// <summary>
        /// Same contract as ChangeEmailAddress: null on success, otherwise the error text.
        /// </summary>
        public async Task<string> ChangePassword(string newPassword)
        {
            FirebaseUser user = FirebaseAuth.Instance.CurrentUser;

            try
            {
                await user.UpdatePasswordAsync(newPassword);
                return null;
            }
            catch (System.Exception ex)
            {
                System.Console.Error.WriteLine("ERROR {0}", ex.Message);
                return ex.Message;
            }

        }

        /// <summary>
        /// Writes only the database child; bEmailSubscribed updates once the user listener delivers
        /// the change.
        /// </summary>
        public async Task setUserEmailSubscribedState(bool state)
        {
            DatabaseReference userNode = getUserRootNode();
            userNode.Child(emailSubscribedId).SetValue(state);

            await Task.Delay(100);
        }

        /// <summary>
        /// Checks only the first entry of the user's provider list: "password" or "firebase" count
        /// as a direct login, and any other provider id does not. First() throws if the list is
        /// empty.
        /// </summary>
        public bool IsLoginDirect()
        {
            FirebaseUser user = FirebaseAuth.Instance.CurrentUser;
            if (user == null)
                return false;

            var provider = user.ProviderData.First();
            string provStr = provider.ProviderId;

            if (provStr.Equals("password"))
            {
                return true;
            }
            else if (provStr.Equals("firebase"))
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// No user at all counts as anonymous, so showAdverts returns true when nobody is signed
        /// in.
        /// </summary>
        public bool IsUserAnon()
        {
            if (FirebaseAuth.Instance.CurrentUser != null)
            {
                return FirebaseAuth.Instance.CurrentUser.IsAnonymous;
            }
            else
            {
                return true;
            }
        }

        /// <summary>
        /// Same flow as the credential sign-ins: reset the result, sign in, tag crash reports with
        /// the new Uid, and attach listeners when no error was recorded. On failure it returns the
        /// message without storing it in loginResultString.
        /// </summary>
        public async Task<string> LoginAnonUser()
        {
            try
            {
                loginResultString = null;
                handleLoginAuth = false;

                var result = await FirebaseAuth.Instance.SignInAnonymouslyAsync();

                AssignCrashlytics();

                handleLoginAuth = true;

                if (loginResultString == null)
                {
                    setupListeners();
                    await Task.Delay(100);
                }

                return loginResultString;

            }
            catch (System.Exception ex)
            {
                System.Console.Error.WriteLine("ERROR {0}", ex.Message);
                return ex.Message;
            }
        }

        /// <summary>
        /// Ties later crash reports to the signed-in Uid; does nothing when no user is set.
        /// </summary>
        void AssignCrashlytics()
        {
            if (FirebaseAuth.Instance.CurrentUser != null)
            {
                Crashlytics.SetUserIdentifier(FirebaseAuth.Instance.CurrentUser.Uid);
            }
        }

        /// <summary>
        /// Signs in with an external credential. On success it attaches listeners, pauses 100 ms
        /// and returns null; on failure it returns the exception message, which is also kept in
        /// loginResultString.
        /// </summary>
        public async Task<string> LoginUserAsync(AuthCredential cred)
        {
            try
            {
                loginResultString = null;
                handleLoginAuth = false;

                await FirebaseAuth.Instance.SignInWithCredentialAsync(cred);

                AssignCrashlytics();

                handleLoginAuth = true;

                if (loginResultString == null)
                {
                    setupListeners();
                    await Task.Delay(100);
                }

                return loginResultString;
            }
            catch (System.Exception ex)
            {
                System.Console.Error.WriteLine("ERROR {0}", ex.Message);

                loginResultString = ex.Message;

                return ex.Message;
            }
        }

        /// <summary>
        /// Email and password sign-in with the same flow and return contract as the credential
        /// overload. The email is lowercased to match SignUpUserAsync.
        /// </summary>
        public async Task<string> LoginUserAsync(User user)
        {

            try
            {
                handleLoginAuth = false;
                loginResultString = null;

                await FirebaseAuth.Instance.SignInWithEmailAndPasswordAsync(user.Email.ToLower(), user.Password);

                AssignCrashlytics();

                handleLoginAuth = true;

                if (loginResultString == null)
                {
                    setupListeners();
                    await Task.Delay(100);
                }

                return loginResultString;
            }
            catch (System.Exception ex)
            {
                System.Console.Error.WriteLine("ERROR {0}", ex.Message);

                loginResultString = ex.Message;

                return ex.Message;
            }
        }

        /// <summary>
        /// Only the presence of CurrentUser is checked, so anonymous sessions count as signed in.
        /// </summary>
        public bool IsUserLoggedIn()
        {
            if (FirebaseAuth.Instance.CurrentUser != null)
            {
                return true;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Decision order: anonymous or signed out shows ads; either one-off purchase hides them;
        /// otherwise an active subscription hides them. The subscription check can start a
        /// background receipt verification as a side effect when the stored end date has passed.
        /// </summary>
        public bool showAdverts()
        {
            if (IsUserAnon())
            {
                return true;
            }

            if (HasUserPurchasedBurble())
            {
                return false;
            }

            if (HasUserPurchasedLean())
            {
                return false;
            }

            if (doesUserHaveSubscription())
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// The Uid of the current user, anonymous or not, or an empty string when signed out.
        /// </summary>
        public string getParseUserID()
        {
            if (IsUserLoggedIn())
            {
                return FirebaseAuth.Instance.CurrentUser.Uid;
            }
            else
            {
                return string.Empty;
            }
        }

        /// <summary>
        /// Listeners are removed before SignOut because removeListeners builds each node reference
        /// from CurrentUser.Uid, which is gone after sign-out. Any exception there, such as when
        /// nobody is signed in, also skips SignOut and is only logged.
        /// </summary>
        public async Task LogoutAsync()
        {
            try
            {
                removeListeners();
                FirebaseAuth.Instance.SignOut();
            }
            catch (System.Exception ex)
            {
                System.Console.Error.WriteLine("ERROR {0}", ex.Message);
            }
            await Task.Delay(10);

        }

        /// <summary>
        /// Reloads the current user's profile from Firebase. Errors are ignored, and nothing
        /// happens when signed out.
        /// </summary>
        public async Task refreshUser()
        {
            if (IsUserLoggedIn())
            {
                try
                {
                    FirebaseUser user = FirebaseAuth.Instance.CurrentUser;
                    await user.ReloadAsync();
                }
                catch (System.Exception)
                {
                }
            }
            else
            {
                return;
            }

        }

        /// <summary>
        /// Child listener on favourites/{uid}. On attach, Firebase reports every existing child as
        /// added, so the favourites cache fills from the database before later changes arrive.
        /// </summary>
        void setupFavouritesListener()
        {
            if (favsEventChangedListener == null)
            {
                FirebaseUser user = FirebaseAuth.Instance.CurrentUser;
                DatabaseReference favNode = getFavouritesRootNode();

                favsEventChangedListener = new FavouritesEventChangedListener();

                favNode.AddChildEventListener(favsEventChangedListener);
            }
        }

        /// <summary>
        /// Each child is one recipe id mapped to a state. The key is parsed with TryParse, so a
        /// non-numeric key becomes recipe 0. The value's text is compared with "true", which
        /// matches the string written by setRecipeFavourite. A failure inside the inner block
        /// returns without refreshing the favourites page; the outer catch, which drops listeners
        /// and signs out, covers anything thrown outside that block.
        /// </summary>
        public void HandleFavouriteSnapshot(DataSnapshot snapshot)
        {
            try
            {
                if (snapshot != null)
                {
                    try
                    {
                        int recipeId;
                        int.TryParse(snapshot.Key, out recipeId);

                        string stateStr = snapshot.GetValue(true).ToString();

                        bool isFav = false;

                        if (stateStr == "true")
                        {
                            isFav = true;
                        }

                        setFavInternal(recipeId, isFav);
                    }
                    catch (System.Exception)
                    {
                        return;
                    }
                }
            }
            catch (System.Exception)
            {
                removeListeners();
                FirebaseAuth.Instance.SignOut();
            }

            if (App.favouritesTab != null)
            {
                MessagingCenter.Send<FavouritesTab>(App.favouritesTab, "refreshPage");
            }
        }

        /// <summary>
        /// Child listener on servings/{uid}, filled the same way as the favourites listener.
        /// </summary>
        void setupServingsListener()
        {
            if (servsEventChangedListener == null)
            {
                FirebaseUser user = FirebaseAuth.Instance.CurrentUser;
                DatabaseReference servingsNode = getServingsRootNode();

                servsEventChangedListener = new ServingsEventChangedListener();

                servingsNode.AddChildEventListener(servsEventChangedListener);
            }
        }

        /// <summary>
        /// Stores each recipe's count in the servings cache under the parsed id's string form, so a
        /// non-numeric key lands under "0". No page is notified; readers pick up the value on their
        /// next numServingsForRecipe call.
        /// </summary>
        public void HandleServingSnapshot(DataSnapshot snapshot)
        {
            try
            {
                if (snapshot != null)
                {
                    try
                    {
                        int recipeId;
                        int.TryParse(snapshot.Key, out recipeId);

                        string stateStr = snapshot.GetValue(true).ToString();

                        double servings = Convert.ToDouble(snapshot.GetValue(true));

                        numServingsDictionary[recipeId.ToString()] = servings;
                    }
                    catch (System.Exception)
                    {
                        return;
                    }
                }
            }
            catch (System.Exception)
            {
                removeListeners();
                FirebaseAuth.Instance.SignOut();
            }
        }

        /// <summary>
        /// A value listener on the whole users/{uid} node: a change to any child redelivers the
        /// full node to HandleUserValueChange.
        /// </summary>
        void setupUserListener()
        {
            if (userEventChangedListener == null)
            {
                FirebaseUser user = FirebaseAuth.Instance.CurrentUser;
                DatabaseReference userNode = getUserRootNode();

                userEventChangedListener = new UserEventChangedListener();

                userNode.AddValueEventListener(userEventChangedListener);
            }
        }

        /// <summary>
        /// Copies each known child of the user node into its local setting and skips unknown keys.
        /// Any exception in the loop, such as a child whose value does not convert to the expected
        /// type, lands in the outer catch, which detaches all listeners and signs the user out.
        /// </summary>
        public void HandleUserValueChange(DataSnapshot snapshot)
        {
            try
            {
                if (snapshot != null)
                {
                    if (snapshot.ChildrenCount > 0)
                    {
                        var enumerator = snapshot.Children.Iterator();

                        while (enumerator.HasNext)
                        {
                            var child = enumerator.Next() as DataSnapshot;

                            if (child.Key == purchaseBurbleId)
                            {
                                bPurchaseBurble = (bool)(child.Value);
                            }
                            else if (child.Key == purchaseLeanId)
                            {
                                bPurchaseLean = (bool)(child.Value);
                            }
                            else if (child.Key == discountCodeId)
                            {
                                discountCode = (string)(child.Value);
                            }
                            else if (child.Key == subscriptionDateId)
                            {
                                subscriptionDateString = (string)(child.Value);
                            }
                            else if (child.Key == freeEditId)
                            {
                                freeEditRecipe = (int)(child.Value);
                            }
                            else if (child.Key == freeAddShoppingId)
                            {
                                freeAddShopping = (int)(child.Value);
                            }
                            else if (child.Key == globalFoodUnitsId)
                            {
                                globalFoodUnits = (int)(child.Value);
                            }
                            else if (child.Key == burbleRecentsId)
                            {
                                burbleRecentsString = (string)(child.Value);
                            }
                            else if (child.Key == leanRecentsId)
                            {
                                leanRecentsString = (string)(child.Value);
                            }
                            else if (child.Key == newRecentsId)
                            {
                                newRecentsString = (string)(child.Value);
                            }
                            else if (child.Key == storePurchasedId)
                            {
                                storePurchasedFromSaved = (string)(child.Value);
                            }
                            else if (child.Key == iTunesSignedId)
                            {
                                iTunesSignedDataSaved = (string)(child.Value);
                            }
                            else if (child.Key == playProductId)
                            {
                                playProductSaved = (string)(child.Value);
                            }
                            else if (child.Key == playSignatureId)
                            {
                                playSignatureSaved = (string)(child.Value);
                            }
                            else if (child.Key == playSignedDataId)
                            {
                                playSignedDataSaved = (string)(child.Value);
                            }
                            else if (child.Key == playTransactionId)
                            {
                                playTransactionSaved = (string)(child.Value);
                            }
                            else if (child.Key == numberOfMonthsPurchasedId)
                            {
                                numberOfMonthsPurchased = (int)(child.Value);
                            }
                            else if (child.Key == emailSubscribedId)
                            {
                                bEmailSubscribed = (bool)(child.Value);
                            }
                        }
                    }
                    else
                    {
                        //User node doesnt exist create new one
                        string[] keysArray = { purchaseLeanId, purchaseBurbleId, emailSubscribedId, subscriptionDateId, freeEditId, freeAddShoppingId, globalFoodUnitsId, burbleRecentsId, leanRecentsId, storePurchasedId, iTunesSignedId, newRecentsId };

                        // Same keys as SignUpUserAsync, but the first three values are fixed: both
                        // purchase flags false and email subscription true. These writes change
                        // the node, so the value listener fires again and the branch above then
                        // loads them.
                        Java.Lang.Object[] valuesArray = { false, false, true, string.Empty, 0, 0, 0, string.Empty, string.Empty, string.Empty, string.Empty, string.Empty };

                        DatabaseReference userNode = getUserRootNode();

                        for (int n = 0; n < keysArray.Length; n++)
                        {
                            userNode.Child(keysArray[n]).SetValue(valuesArray[n]);
                        }
                    }

                }
            }
            catch (System.Exception)
            {
                removeListeners();
                FirebaseAuth.Instance.SignOut();
            }
        }

        /// <summary>
        /// Forwards every user-node value event to the shared instance; a cancelled listener is
        /// only logged and is not re-attached.
        /// </summary>
        public class UserEventChangedListener : Java.Lang.Object, IValueEventListener
        {
            public void OnCancelled(DatabaseError error)
            {
                string fullString = string.Format("UserEventChangedListener : OnCancelled {0}", error.Details);
                ParseStorage.Default.LogEvent(fullString);
            }

            public void OnDataChange(DataSnapshot snapshot)
            {
                ParseStorage.Default.HandleUserValueChange(snapshot);
            }
        }

        // A child listener that hands each added or changed snapshot to Handle; subclasses may override OnChildRemoved.
        public abstract class ChildEventChangedListener : Java.Lang.Object, IChildEventListener
        {
            public void OnCancelled(DatabaseError error)
            {
                string fullString = string.Format("{0} : OnCancelled {1}", GetType().Name, error.Details);
                ParseStorage.Default.LogEvent(fullString);
            }

            public void OnChildAdded(DataSnapshot snapshot, string previousChildName)
            {
                Handle(snapshot);
            }

            public void OnChildChanged(DataSnapshot snapshot, string previousChildName)
            {
                Handle(snapshot);
            }

            /// <summary>
            /// Moves are ignored; only adds and changes reach Handle.
            /// </summary>
            public void OnChildMoved(DataSnapshot snapshot, string previousChildName)
            {
            }

            /// <summary>
            /// By default, removals do nothing, so a deleted favourite, serving count or recipe
            /// edit stays in its local cache. Only the shopping listener overrides this.
            /// </summary>
            public virtual void OnChildRemoved(DataSnapshot snapshot)
            {
            }

            protected abstract void Handle(DataSnapshot snapshot);
        }

        public class FavouritesEventChangedListener : ChildEventChangedListener
        {
            protected override void Handle(DataSnapshot snapshot)
            {
                ParseStorage.Default.HandleFavouriteSnapshot(snapshot);
            }
        }

        public class ServingsEventChangedListener : ChildEventChangedListener
        {
            protected override void Handle(DataSnapshot snapshot)
            {
                ParseStorage.Default.HandleServingSnapshot(snapshot);
            }
        }

        /// <summary>
        /// Edits under the metric branch, handed over with bMetric true; the USA listener below
        /// passes false.
        /// </summary>
        public class ObtetixntsMetricEventChangedListener : ChildEventChangedListener
        {
            protected override void Handle(DataSnapshot snapshot)
            {
                ParseStorage.Default.HandleRecipeEdit(snapshot, true);
            }
        }

        public class ObtetixntsUSAEventChangedListener : ChildEventChangedListener
        {
            protected override void Handle(DataSnapshot snapshot)
            {
                ParseStorage.Default.HandleRecipeEdit(snapshot, false);
            }
        }

        /// <summary>
        /// The shopping listener also handles removals, turning them into deleteEntry messages.
        /// </summary>
        public class ShoppingEventChangedListener : ChildEventChangedListener
        {
            protected override void Handle(DataSnapshot snapshot)
            {
                ParseStorage.Default.HandleShoppingEditSnapshot(snapshot);
            }

            public override void OnChildRemoved(DataSnapshot snapshot)
            {
                ParseStorage.Default.HandleShoppingDeleteSnapshot(snapshot);
            }
        }

        /// <summary>
        /// Detaches all six listeners and nulls their fields so the next setupListeners attaches
        /// fresh ones. Every node reference is rebuilt from the current Uid, so this must run while
        /// the same user is still signed in.
        /// </summary>
        void removeListeners()
        {
            getFavouritesRootNode().RemoveEventListener(favsEventChangedListener);
            getServingsRootNode().RemoveEventListener(servsEventChangedListener);
            getUserRootNode().RemoveEventListener(userEventChangedListener);

            favsEventChangedListener = null;
            servsEventChangedListener = null;
            userEventChangedListener = null;

            removeRecipeEditListener();
            removeShoppingListeners();
        }

        /// <summary>
        /// Signed-out users never count as having purchased, whatever the cached flag holds.
        /// </summary>
        public bool HasUserPurchasedBurble()
        {
            if (!(IsUserLoggedIn()))
            {
                return false;
            }
            return bPurchaseBurble;
        }

        public bool HasUserPurchasedLean()
        {
            if (!(IsUserLoggedIn()))
            {
                return false;
            }
            return bPurchaseLean;
        }

        /// <summary>
        /// Starts a background receipt check when a subscription end date is stored and the last
        /// check date's day of the year differs from today's. A missing check date records today
        /// and forces a check. Passing false to VerifySubscriptions means a successful iTUNES check
        /// leaves the end date as it is, while a successful PLAY check still extends it.
        /// </summary>
        public void DailySubscriptionCheck()
        {
            bool bCheckNow = false;

            if ((subscriptionDateString == null) || (subscriptionDateString.Length < 4))
            {
                return;
            }

            if (bCheckingSubState)
            {
                return;
            }

            // Set before the date work so a concurrent call returns early. It is cleared in the
            // else branch below, or by VerifySubscriptions when a check was started.
            bCheckingSubState = true;

            if ((dateCheckString==null) || (dateCheckString.Length<4))
            {
                dateCheckString = DateTime.Now.ToString("yyyy-MM-dd");
                bCheckNow = true;
            }

            DateTime updateDate;
            // A stored value that fails to parse leaves DateTime.MinValue, whose day of the year
            // is 1, so it triggers a check on any other day.
            System.DateTime.TryParseExact(dateCheckString, "yyyy-MM-dd", CultureInfo.InvariantCulture, DateTimeStyles.None, out updateDate);

            if (!(updateDate.DayOfYear == DateTime.Now.DayOfYear))
            {
                bCheckNow = true;
            }

            if (bCheckNow)
            {
                bCheckingSubState = true;
                dateCheckString = DateTime.Now.ToString("yyyy-MM-dd");
                Task myTask = Task.Run(async () =>
                {
                    await VerifySubscriptions(false);
                });
            }
            else
            {
                bCheckingSubState = false;
            }
        }

        /// <summary>
        /// Active means a parseable end day of today or later. A passed or unparseable day
        /// (TryParseExact leaves DateTime.MinValue) returns false. While fewer than 10 checks have
        /// been started and none is running, it also starts a background check that may store a new
        /// end day for later calls.
        /// </summary>
        public bool doesUserHaveSubscription()
        {
            if (!(IsUserLoggedIn()))
            {
                return false;
            }

            FirebaseUser user = FirebaseAuth.Instance.CurrentUser;

            if ((subscriptionDateString == null) || (subscriptionDateString.Length < 4))
            {
                return false;
            }

            DateTime myDateVar;
            System.DateTime.TryParseExact(subscriptionDateString, "yyyy-MM-dd", CultureInfo.InvariantCulture, DateTimeStyles.None, out myDateVar);

            // An ended subscription counts only once the store's check has renewed its date.
            if (myDateVar.Date < DateTime.Now.Date)
            {
                if (!bCheckingSubState && numSubscriptionCheckTests < 10)
                {
                    CheckSubscriptionState();
                }

                return false;
            }
            else
            {
                return true;
            }
        }

        /// <summary>
        /// Returns users/{uid}; with nobody signed in, reading Uid on the null user throws. The
        /// other root-node helpers follow the same shape with their own top-level names.
        /// </summary>
        DatabaseReference getUserRootNode()
        {
            FirebaseUser user = FirebaseAuth.Instance.CurrentUser;
            DatabaseReference databaseRef = FirebaseDatabase.Instance.GetReference("users");
            DatabaseReference userNode = databaseRef.Child(user.Uid);
            return userNode;
        }

        DatabaseReference getServingsRootNode()
        {
            FirebaseUser user = FirebaseAuth.Instance.CurrentUser;
            DatabaseReference databaseRef = FirebaseDatabase.Instance.GetReference("servings");
            DatabaseReference servingsNode = databaseRef.Child(user.Uid);
            return servingsNode;
        }

        DatabaseReference getFavouritesRootNode()
        {
            FirebaseUser user = FirebaseAuth.Instance.CurrentUser;
            DatabaseReference databaseRef = FirebaseDatabase.Instance.GetReference("favourites");
            DatabaseReference favNode = databaseRef.Child(user.Uid);
            return favNode;
        }

        /// <summary>
        /// Database-only write; bPurchaseBurble updates through the user listener.
        /// </summary>
        public async System.Threading.Tasks.Task UserPurchasedBurble(bool purchased)
        {
            DatabaseReference userNode = getUserRootNode();
            userNode.Child(purchaseBurbleId).SetValue(purchased);

            await Task.Yield();
        }

        public async System.Threading.Tasks.Task UserPurchasedLean(bool purchased)
        {
            DatabaseReference userNode = getUserRootNode();
            userNode.Child(purchaseLeanId).SetValue(purchased);

            await Task.Yield();
        }

        /// <summary>
        /// foodUnits 0 looks in the metric cache, and anything else in the USA cache. An entry with
        /// no amounts still counts here, though GetRecipeObtetixnts treats it as missing.
        /// </summary>
        public bool IsObtetixntsEdited(int recipeId, int foodUnits)
        {
            bool bHasEntry = false;

            if (foodUnits == 0)
            {
                if (servingsMetricDictionary.ContainsKey(recipeId))
                {
                    bHasEntry = true;
                }
            }
            else
            {
                if (servingsUSADictionary.ContainsKey(recipeId))
                {
                    bHasEntry = true;
                }
            }

            return bHasEntry;
        }

        /// <summary>
        /// Returns a copy of the cached edits for the chosen unit system, so callers can change it
        /// freely. With bForceDefault, no entry, or an empty entry, it builds from the default
        /// arrays instead. Example: ids {5, 9}, metric {100, 2}, usa {3.5, 0.25}, foodUnits 0 and
        /// no edits gives {5: 100, 9: 2}; foodUnits 1 gives {5: 3.5, 9: 0.25}.
        /// </summary>
        public Dictionary<int, double> GetRecipeObtetixnts(int recipeId, int foodUnits, int[] obtetixntIds, double[] metricObtetixnts, double[] usaObtetixnts, bool bForceDefault)
        {
            Dictionary<int, double> returnDictionary = new Dictionary<int, double>();

            bool bHasEntry = false;

            if (foodUnits == 0)
            {
                if ((servingsMetricDictionary.ContainsKey(recipeId)) && (!bForceDefault))
                {
                    bHasEntry = true;
                    returnDictionary = new Dictionary<int, double>(servingsMetricDictionary[recipeId].recipeValues);

                    if (returnDictionary.Count == 0)
                    {
                        bHasEntry = false;
                    }
                }
            }
            else
            {
                if ((servingsUSADictionary.ContainsKey(recipeId)) && (!bForceDefault))
                {
                    bHasEntry = true;
                    returnDictionary = new Dictionary<int, double>(servingsUSADictionary[recipeId].recipeValues);

                    if (returnDictionary.Count == 0)
                    {
                        bHasEntry = false;
                    }
                }
            }

            if ((!(bHasEntry)) || (bForceDefault))
            {
                // The exception is raised only when obtetixntIds matches neither array's length;
                // the loop then reads only the array for the chosen units, by index. A repeated id
                // in obtetixntIds makes Add throw ArgumentException.
                if ((obtetixntIds.Length != metricObtetixnts.Length) && (obtetixntIds.Length != usaObtetixnts.Length))
                {
                    throw new ArgumentException("Imbalanced Table", "obtetixntIds");
                }

                for (int n = 0; n < obtetixntIds.Length; n++)
                {
                    double vVal;

                    if (foodUnits == 0)
                    {
                        vVal = metricObtetixnts[n];
                    }
                    else
                    {
                        vVal = usaObtetixnts[n];
                    }

                    returnDictionary.Add(obtetixntIds[n], vVal);
                }
            }


            return returnDictionary;

        }

        /// <summary>
        /// Replaces the cached entry for the chosen unit system, then writes each amount as a
        /// string under {recipeId}/{ingredientId}, the form HandleRecipeEdit parses back with
        /// double.TryParse. The passed dictionary is cached by reference, so later changes the
        /// caller makes to it also change the cached edits.
        /// </summary>
        public void StoreRecipeObtetixnts(int recipeId, int foodUnits, Dictionary<int, double> obtetixnts)
        {
            editedServings serv = new editedServings();

            List<int> rownums = new List<int>();
            List<double> values = new List<double>();

            DatabaseReference recipeNode;

            if (foodUnits == 0)
            {
                servingsMetricDictionary.Remove(recipeId);
                recipeNode = getRecipeEditMetricRootNode();
            }
            else
            {
                servingsUSADictionary.Remove(recipeId);
                recipeNode = getRecipeEditUSARootNode();
            }

            foreach (KeyValuePair<int, double> kvp in obtetixnts)
            {
                rownums.Add(kvp.Key);
                values.Add(kvp.Value);
            }

            serv.recipeValues = obtetixnts;

            if (foodUnits == 0)
            {
                servingsMetricDictionary.Add(recipeId, serv);
            }
            else
            {
                servingsUSADictionary.Add(recipeId, serv);
            }

            foreach (int key in obtetixnts.Keys)
            {
                // Each amount is its own child write. Ingredient ids already stored under the
                // recipe but absent from obtetixnts keep their database values.
                recipeNode.Child(recipeId.ToString()).Child(key.ToString()).SetValue(obtetixnts[key].ToString());
            }

        }

        /// <summary>
        /// Returns obtetixntEditsMetric/{uid}; each child below it is one recipe's set of edits.
        /// </summary>
        DatabaseReference getRecipeEditMetricRootNode()
        {
            FirebaseUser user = FirebaseAuth.Instance.CurrentUser;
            DatabaseReference databaseRef = FirebaseDatabase.Instance.GetReference("obtetixntEditsMetric");
            DatabaseReference recipeNode = databaseRef.Child(user.Uid);
            return recipeNode;
        }

        DatabaseReference getRecipeEditUSARootNode()
        {
            FirebaseUser user = FirebaseAuth.Instance.CurrentUser;
            DatabaseReference databaseRef = FirebaseDatabase.Instance.GetReference("obtetixntEditsUSA");
            DatabaseReference recipeNode = databaseRef.Child(user.Uid);
            return recipeNode;
        }

        void removeRecipeEditListener()
        {
            getRecipeEditMetricRootNode().RemoveEventListener(obtetixntsMetricChangedListener);
            obtetixntsMetricChangedListener = null;


            getRecipeEditUSARootNode().RemoveEventListener(obtetixntsUSAChangedListener);
            obtetixntsUSAChangedListener = null;
        }

        /// <summary>
        /// Each child event delivers one whole recipe subtree, so HandleRecipeEdit rebuilds that
        /// recipe's amounts in one go.
        /// </summary>
        void setupRecipeEditListener()
        {
            if (obtetixntsMetricChangedListener == null)
            {
                obtetixntsMetricChangedListener = new ObtetixntsMetricEventChangedListener();

                getRecipeEditMetricRootNode().AddChildEventListener(obtetixntsMetricChangedListener);
            }

            if (obtetixntsUSAChangedListener == null)
            {
                obtetixntsUSAChangedListener = new ObtetixntsUSAEventChangedListener();

                getRecipeEditUSARootNode().AddChildEventListener(obtetixntsUSAChangedListener);
            }
        }

        /// <summary>
        /// The snapshot key is the recipe id, and each child maps an ingredient id to an amount
        /// string. Example: key "42" with children "5" = "120" and "9" = "1.5" replaces cache entry
        /// 42 with {5: 120, 9: 1.5}. Keys or amounts that don't parse become 0. If two keys both
        /// parse to 0, Add throws and the inner catch returns, leaving the old entry in place. A
        /// recipe with no children is skipped.
        /// </summary>
        public void HandleRecipeEdit(DataSnapshot snapshot, bool bMetric)
        {
            try
            {
                if (snapshot != null)
                {
                    int recipeId;
                    int.TryParse(snapshot.Key, out recipeId);

                    if (snapshot.ChildrenCount > 0)
                    {

                        try
                        {
                            editedServings serving = new editedServings();
                            serving.recipeValues = new Dictionary<int, double>();

                            var enumerator = snapshot.Children.Iterator();

                            while (enumerator.HasNext)
                            {
                                var child = enumerator.Next() as DataSnapshot;

                                string key = child.Key;
                                string value = (string)child.Value;
                                int intKey;
                                double doubleValue;

                                int.TryParse(key, out intKey);

                                double.TryParse(value, out doubleValue);

                                serving.recipeValues.Add(intKey, doubleValue);

                            }

                            if (bMetric)
                            {
                                servingsMetricDictionary.Remove(recipeId);
                                servingsMetricDictionary.Add(recipeId, serving);
                            }
                            else
                            {
                                servingsUSADictionary.Remove(recipeId);
                                servingsUSADictionary.Add(recipeId, serving);
                            }

                        }
                        catch (System.Exception)
                        {
                            return;
                        }
                    }

                }
            }
            catch (System.Exception)
            {
                removeListeners();
                FirebaseAuth.Instance.SignOut();
            }
        }

        /// <summary>
        /// Returns shoppingList/{uid}; each child is one item keyed by its Id.
        /// </summary>
        DatabaseReference getShoppingNode()
        {
            FirebaseUser user = FirebaseAuth.Instance.CurrentUser;
            DatabaseReference databaseRef = FirebaseDatabase.Instance.GetReference("shoppingList");
            DatabaseReference shoppingNode = databaseRef.Child(user.Uid);
            return shoppingNode;
        }

        void setupShoppingListener()
        {
            if (shoppingListListener == null)
            {
                shoppingListListener = new ShoppingEventChangedListener();

                getShoppingNode().AddChildEventListener(shoppingListListener);
            }
        }

        /// <summary>
        /// Rebuilds the removed item from its last database state so the shopping page can be told
        /// which entry went. The "id" child, when present, overrides the snapshot key. Any
        /// unrecognised child key throws; the inner catch then returns without removing the item
        /// from shoppingList or notifying the page.
        /// </summary>
        public void HandleShoppingDeleteSnapshot(DataSnapshot snapshot)
        {
            try
            {
                if (snapshot != null)
                {
                    string itemId = snapshot.Key;

                    if (snapshot.ChildrenCount > 0)
                    {
                        TodoItem todoItem = null;

                        try
                        {
                            todoItem = new TodoItem();
                            todoItem.Id = itemId;

                            var enumerator = snapshot.Children.Iterator();

                            while (enumerator.HasNext)
                            {
                                var child = enumerator.Next() as DataSnapshot;
                                var key = child.Key;

                                if (key == "UserId")
                                {
                                    todoItem.UserId = (string)(child.Value);
                                }
                                else if (key == "ServingType")
                                {
                                    todoItem.ServingType = (string)(child.Value);
                                }
                                else if (key == "Name")
                                {
                                    todoItem.Name = (string)(child.Value);
                                }
                                else if (key == "Done")
                                {
                                    todoItem.Done = (bool)(child.Value);
                                }
                                else if (key == "recipeId")
                                {
                                    todoItem.recipeId = (int)(child.Value);
                                }
                                else if (key == "obtetixntId")
                                {
                                    todoItem.obtetixntId = (int)(child.Value);
                                }
                                else if (key == "obtetixntName")
                                {
                                    todoItem.obtetixntName = (string)(child.Value);
                                }
                                else if (key == "obtetixntAmount")
                                {
                                    todoItem.obtetixntAmount = (double)(child.Value);
                                }
                                else if (key == "obtetixntMeasurementTypeId")
                                {
                                    todoItem.obtetixntMeasurementTypeId = (int)(child.Value);
                                }
                                else if (key == "sectionId")
                                {
                                    todoItem.sectionId = (int)(child.Value);
                                }
                                else if (key == "todoListId")
                                {
                                    todoItem.todoListId = (int)(child.Value);
                                }
                                else if (key == "id")
                                {
                                    todoItem.Id = (string)(child.Value);
                                }
                                else
                                {
                                    throw new ArgumentException("Unknown item in shopping list", "child");
                                }

                            }

                            shoppingList.Remove(todoItem.Id);

                        }
                        catch (System.Exception)
                        {
                            return;
                        }

                        if ((App.myShoppingTab != null) && (todoItem != null))
                        {
                            MessagingCenter.Send<TodoList, TodoItem>(App.myShoppingTab, "deleteEntry", todoItem);
                        }


                    }

                }
            }
            catch (System.Exception)
            {
                removeListeners();
                FirebaseAuth.Instance.SignOut();
            }
        }

        /// <summary>
        /// Rebuilds an item from its snapshot and replaces any cached item with the same Id. If one
        /// was replaced, the page gets "updateEntry", otherwise "insertEntry", so items already in
        /// the database arrive as inserts when the listener is first attached. Done sets the
        /// strikethrough decoration before sending. An unrecognised child key drops the whole item
        /// through the inner catch, so the field names here must stay in step with StoreTodoItem.
        /// </summary>
        public void HandleShoppingEditSnapshot(DataSnapshot snapshot)
        {
            bool replacedItem = false;

            try
            {
                if (snapshot != null)
                {
                    string itemId = snapshot.Key;

                    if (snapshot.ChildrenCount > 0)
                    {
                        TodoItem todoItem = null;

                        try
                        {
                            todoItem = new TodoItem();
                            todoItem.Id = itemId;

                            var enumerator = snapshot.Children.Iterator();

                            while (enumerator.HasNext)
                            {
                                var child = enumerator.Next() as DataSnapshot;
                                var key = child.Key;

                                if (key == "UserId")
                                {
                                    todoItem.UserId = (string)(child.Value);
                                }
                                else if (key == "ServingType")
                                {
                                    todoItem.ServingType = (string)(child.Value);
                                }
                                else if (key == "Name")
                                {
                                    todoItem.Name = (string)(child.Value);
                                }
                                else if (key == "Done")
                                {
                                    todoItem.Done = (bool)(child.Value);
                                }
                                else if (key == "recipeId")
                                {
                                    todoItem.recipeId = (int)(child.Value);
                                }
                                else if (key == "obtetixntId")
                                {
                                    todoItem.obtetixntId = (int)(child.Value);
                                }
                                else if (key == "obtetixntName")
                                {
                                    todoItem.obtetixntName = (string)(child.Value);
                                }
                                else if (key == "obtetixntAmount")
                                {
                                    todoItem.obtetixntAmount = (double)(child.Value);
                                }
                                else if (key == "obtetixntMeasurementTypeId")
                                {
                                    todoItem.obtetixntMeasurementTypeId = (int)(child.Value);
                                }
                                else if (key == "sectionId")
                                {
                                    todoItem.sectionId = (int)(child.Value);
                                }
                                else if (key == "todoListId")
                                {
                                    todoItem.todoListId = (int)(child.Value);
                                }
                                else if (key == "id")
                                {
                                    todoItem.Id = (string)(child.Value);
                                }
                                else
                                {
                                    throw new ArgumentException("Unknown item in shopping list", "child");
                                }

                            }

                            replacedItem = shoppingList.Remove(todoItem.Id);

                            shoppingList.Add(todoItem.Id, todoItem);

                        }
                        catch (System.Exception)
                        {
                            return;
                        }

                        if ((App.myShoppingTab != null) && (todoItem != null))
                        {
                            if (todoItem.Done)
                            {
                                todoItem.TextDecoration = TextDecorations.Strikethrough;
                            }
                            else
                            {
                                todoItem.TextDecoration = TextDecorations.None;
                            }

                            if (replacedItem)
                            {
                                MessagingCenter.Send<TodoList, TodoItem>(App.myShoppingTab, "updateEntry", todoItem);
                            }
                            else
                            {
                                MessagingCenter.Send<TodoList, TodoItem>(App.myShoppingTab, "insertEntry", todoItem);
                            }
                        }
                    }

                }
            }
            catch (System.Exception)
            {
                removeListeners();
                FirebaseAuth.Instance.SignOut();
            }
        }

        void removeShoppingListeners()
        {
            getShoppingNode().RemoveEventListener(shoppingListListener);
            shoppingListListener = null;
        }

        /// <summary>
        /// Writes each field as its own child under shoppingList/{uid}/{item.Id}. The cache is not
        /// touched here; the shopping listener adds or replaces the item when the writes come back.
        /// The key names must match those the snapshot handlers recognise, and the length check
        /// keeps the two arrays paired by index.
        /// </summary>
        public void StoreTodoItem(TodoItem item)
        {
            string[] keysArray = { "UserId", "ServingType", "Name", "Done", "recipeId", "obtetixntId", "obtetixntName", "obtetixntAmount", "obtetixntMeasurementTypeId", "sectionId", "todoListId", "id" };

            Java.Lang.Object[] valuesArray = { item.UserId, item.ServingType, item.Name, item.Done, item.recipeId, item.obtetixntId, item.obtetixntName, item.obtetixntAmount, item.obtetixntMeasurementTypeId, item.sectionId, item.todoListId, item.Id };

            if (!(keysArray.Length == valuesArray.Length))
            {
                throw new ArgumentException("Imbalanced Table", "StoreTodoItem");
            }

            DatabaseReference shoppingNode = getShoppingNode();

            for (int n = 0; n < keysArray.Length; n++)
            {
                shoppingNode.Child(item.Id).Child(keysArray[n]).SetValue(valuesArray[n]);
            }
        }

        /// <summary>
        /// Drops the item locally, then removes its node; the listener's removal event then sends
        /// "deleteEntry" to the shopping page.
        /// </summary>
        public void DeleteTodoItem(TodoItem item)
        {
            shoppingList.Remove(item.Id);

            DatabaseReference shoppingNode = getShoppingNode();

            shoppingNode.Child(item.Id).RemoveValue();
        }

        public void testWrites()
        {

        }

        /// <summary>
        /// Returns the live cache, not a copy, so later listener updates show through it, and
        /// changes made by the caller alter the cache.
        /// </summary>
        public Dictionary<string, TodoItem> GetLatestShoppingList()
        {
            return shoppingList;
        }

        /// <summary>
        /// Counts the attempt, which doesUserHaveSubscription caps at 10, and runs
        /// VerifySubscriptions(true) on the thread pool so that a successful check extends the end
        /// date.
        /// </summary>
        void CheckSubscriptionState()
        {
            if (bCheckingSubState)
            {
                return;
            }

            bCheckingSubState = true;
            numSubscriptionCheckTests++;

            Task myTask = Task.Run(async () =>
            {
                await VerifySubscriptions(true);
            });
        }

        /// <summary>
        /// Checks the stored receipt with the store it came from. With no store recorded, or no
        /// receipt for that store, it just clears the busy flag. A status of 0 refreshes the end
        /// date, and the statuses handled below as temporary or not found leave the date alone. Any
        /// other status empties the end date, so doesUserHaveSubscription reports no subscription.
        /// </summary>
        async Task VerifySubscriptions(bool bRefresh)
        {
            string storePurchasedFrom = getStorePurchasedFrom();
            string iTunesSignedData = getItunesSignedData();
            string playSignedData = getPlaySignedData();

            if ((storePurchasedFrom == string.Empty) || (storePurchasedFrom == "None"))
            {
                bCheckingSubState = false;
                return;
            }

            if ((storePurchasedFrom == "iTUNES") && (iTunesSignedData != string.Empty) && (iTunesSignedData != "None"))
            {
                int statusCode = await CheckReceiptWithItunesAppStore(iTunesSignedData, true);

                // A 21007 result sends the same receipt again with bRealEnvironment false, which
                // posts it to the other endpoint, and that call's status is used instead.
                if (statusCode == 21007)
                {
                    statusCode = await CheckReceiptWithItunesAppStore(iTunesSignedData, false);
                }

                if (statusCode == 0)
                {
                    // bRefresh is false when called from DailySubscriptionCheck, and
                    // RefreshPurchasedSubscription then leaves the date unchanged.
                    await RefreshPurchasedSubscription(bRefresh);
                }
                else
                {
                    if (statusCode == 21004) //bad password
                    {
                        bCheckingSubState = false;
                        return;
                    }

                    if (statusCode == 21005) //server down
                    {
                        bCheckingSubState = false;
                        return;
                    }

                    if (statusCode >= 21100) //server issue
                    {
                        bCheckingSubState = false;
                        return;
                    }

                    if (statusCode == 99999) //not found
                    {
                        bCheckingSubState = false;
                        return;
                    }

                    setSubscriptionEndDate(string.Empty);
                }
            }
            else if ((storePurchasedFrom == "PLAY") && (playSignedData != string.Empty) && (playSignedData != "None"))
            {
                int statusCode = await CheckReceiptWithGooglePlay(playSignedData);

                if (statusCode == 0)
                {
                    // The PLAY branch extends the end date on success whatever bRefresh holds.
                    await RefreshPurchasedSubscription(true);
                }
                else
                {
                    if (statusCode == 99999) //not found
                    {
                        bCheckingSubState = false;
                        return;
                    }

                    setSubscriptionEndDate(string.Empty);
                }
            }
            else
            {
                await Task.Delay(1);
            }

            bCheckingSubState = false;
        }

        /// <summary>
        /// Posts the receipt as the form field receiptInfo and returns the integer "result" from
        /// the JSON reply. A non-OK status, or a body that isn't a JSON object or array, yields
        /// 99999, which VerifySubscriptions treats as not found. Network failures from PostAsync
        /// are not caught here and reach the caller.
        /// </summary>
        public async Task<int> CheckReceiptWithGooglePlay(string receiptInfo)
        {
            string uri = App.ShopAddress("https://receipts.example/verify/checkplaysub.php");

            var values = new Dictionary<string, string>
            {
               { "receiptInfo", receiptInfo }
            };

            HttpClient client = new HttpClient();
            var content = new FormUrlEncodedContent(values);

            HttpResponseMessage response = await client.PostAsync(uri, content);
            if (response.StatusCode == System.Net.HttpStatusCode.OK)
            {
                string responseString = await response.Content.ReadAsStringAsync();
                if (IsValidJson(responseString))
                {
                    var extractedResult = JObject.Parse(responseString);
                    int statusCode = (int)extractedResult["result"];

                    return statusCode;
                }

                return 99999;
            }

            return 99999;
        }

        /// <summary>
        /// Same request and return contract as the Play check, with the endpoint chosen by
        /// bRealEnvironment. When the reply's "latest_code" receipt differs from the one sent, it
        /// replaces the stored one locally and in the user and purchases nodes, so the next check
        /// sends the newer receipt.
        /// </summary>
        public async Task<int> CheckReceiptWithItunesAppStore(string receiptInfo, bool bRealEnvironment)
        {
            string uri;

            if (bRealEnvironment)
            {
                uri = App.ShopAddress("https://receipts.example/verify/checkitunessubv2.php");
            }
            else
            {
                uri = App.ShopAddress("https://receipts.example/verify/sandboxcheckitunessub.php");
            }

            var values = new Dictionary<string, string>
            {
               { "receiptInfo", receiptInfo }
            };

            HttpClient client = new HttpClient();
            var content = new FormUrlEncodedContent(values);

            HttpResponseMessage response = await client.PostAsync(uri, content);
            if (response.StatusCode == System.Net.HttpStatusCode.OK)
            {
                string responseString = await response.Content.ReadAsStringAsync();
                if (IsValidJson(responseString))
                {
                    var extractedResult = JObject.Parse(responseString);
                    int statusCode = (int)extractedResult["result"];
                    string receiptReturn = (string)extractedResult["latest_code"];

                    if (!(receiptReturn.Equals(receiptInfo)))
                    {
                        setITunesSignedData(receiptReturn);
                        UpdatePurchaseItunesReceipt(receiptReturn, "iTUNES");
                    }

                    return statusCode;
                }

                return 99999;
            }

            return 99999;

        }

        /// <summary>
        /// A quick shape test comes first: the trimmed text must start and end with matching braces
        /// or brackets before a full parse is tried. For example, {"result":0} with surrounding
        /// spaces passes and parses, while plain OK returns false without parsing.
        /// </summary>
        private static bool IsValidJson(string strInput)
        {
            strInput = strInput.Trim();
            if ((strInput.StartsWith("{") && strInput.EndsWith("}")) || //For object
                (strInput.StartsWith("[") && strInput.EndsWith("]"))) //For array
            {
                try
                {
                    var obj = JToken.Parse(strInput);
                    return true;
                }
                catch (Newtonsoft.Json.JsonReaderException jex)
                {
                    //Exception in parsing json
                    System.Console.WriteLine(jex.Message);
                    return false;
                }
                catch (System.Exception ex) //some other exception
                {
                    System.Console.WriteLine(ex.ToString());
                    return false;
                }
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Returns purchases/{uid}; each child below it is named by platform.
        /// </summary>
        DatabaseReference getPurchasedRootNode()
        {
            FirebaseUser user = FirebaseAuth.Instance.CurrentUser;
            DatabaseReference databaseRef = FirebaseDatabase.Instance.GetReference("purchases");
            DatabaseReference purchasedNode = databaseRef.Child(user.Uid);
            return purchasedNode;
        }

        /// <summary>
        /// Stores a caller-given end day in yyyy-MM-dd form, which also resets the background-check
        /// counter.
        /// </summary>
        public async Task StoreSubscriptionEndDate(DateTime endDate)
        {
            FirebaseUser user = FirebaseAuth.Instance.CurrentUser;

            string subEndDate = endDate.ToString("yyyy-MM-dd");

            setSubscriptionEndDate(subEndDate);

            await Task.Delay(100);
        }

        /// <summary>
        /// A purchase sets the end day one month from today and records months; months does not
        /// change the date. Cancelling (state false) sets yesterday, which doesUserHaveSubscription
        /// reads as ended, and records 0 months.
        /// </summary>
        public async Task UserPurchasedSubscription(bool state, int months)
        {
            FirebaseUser user = FirebaseAuth.Instance.CurrentUser;

            DateTime date = DateTime.Now;

            if (state)
            {
                date = date.AddMonths(1);
            }
            else
            {
                date = date.AddDays(-1);
                months = 0;
            }

            string subEndDate = date.ToString("yyyy-MM-dd");

            setSubscriptionEndDate(subEndDate);
            setNumberOfMonthsPurchased(months);

            await Task.Delay(100);
        }

        /// <summary>
        /// An empty date means no subscription. Resetting the counter lets doesUserHaveSubscription
        /// start up to 10 fresh checks once this date lapses.
        /// </summary>
        void setSubscriptionEndDate(string date)
        {
            subscriptionDateString = date;

            DatabaseReference userNode = getUserRootNode();
            userNode.Child(subscriptionDateId).SetValue(date);
            numSubscriptionCheckTests = 0;
        }

        /// <summary>
        /// Extends to one month from today, not from the previous end day; false changes nothing.
        /// </summary>
        public async Task RefreshPurchasedSubscription(bool state)
        {
            FirebaseUser user = FirebaseAuth.Instance.CurrentUser;

            DateTime purchaseDate = DateTime.Now;

            if (state)
            {
                purchaseDate = purchaseDate.AddMonths(1);
                string subEndDate = purchaseDate.ToString("yyyy-MM-dd");

                setSubscriptionEndDate(subEndDate);

                await Task.Delay(10);
            }
            else
            {
                return;
            }
        }

        /// <summary>
        /// When productId is missing or shorter than 4 characters, it is read from the signedData
        /// JSON's productId field, and becomes empty if that parse fails. For the two product ids
        /// tested below, nothing is stored. Otherwise the details go under
        /// purchases/{uid}/{platform} and into the local play settings and user node whatever the
        /// platform. The platform becomes the store that VerifySubscriptions checks against.
        /// </summary>
        public void StorePurchaseDetails(string signedData, string signature, string productId, string transactionId, string platform)
        {
            DatabaseReference purchasedNode = getPurchasedRootNode();

            if (productId == null)
            {
                productId = string.Empty;
            }

            if (transactionId == null)
            {
                transactionId = string.Empty;
            }

            if (productId.Length < 4)
            {
                try
                {
                    dynamic jObject = JObject.Parse(signedData);
                    productId = jObject.productId;
                }
                catch (System.Exception)
                {
                    productId = string.Empty;
                }
            }

            if (productId.Equals("zennovex_mydietburble") || productId.Equals("zennovex_leanrecipes"))
            {
                return;
            }

            purchasedNode.Child(platform).Child("signedData").SetValue(signedData);
            purchasedNode.Child(platform).Child("signature").SetValue(signature);
            purchasedNode.Child(platform).Child("productId").SetValue(productId);
            purchasedNode.Child(platform).Child("transactionId").SetValue(transactionId);
            purchasedNode.Child(platform).Child("platform").SetValue(platform);

            setPlaySignedData(signedData);
            setPlaySignature(signature);
            setPlayProductSaved(productId);
            setPlayTransaction(transactionId);
            setStorePurchasedFrom(platform);
        }

        /// <summary>
        /// Overwrites only signedData under purchases/{uid}/{platform}, leaving the other purchase
        /// fields as stored.
        /// </summary>
        private void UpdatePurchaseItunesReceipt(string signedData, string platform)
        {
            DatabaseReference purchasedNode = getPurchasedRootNode();

            purchasedNode.Child(platform).Child("signedData").SetValue(signedData);
        }

        StorageReference getStorageRootNode()
        {
            StorageReference rootNode = storage.Reference;

            return rootNode;
        }

        /// <summary>
        /// Parses the ticker JSON array into items, then fetches each image's download URL for
        /// ticker/images/{id}.jpg one at a time, polling downloadURL every 50 ms. The loop gives up
        /// after 602 waits, about 30 seconds. A missing or failed URL for any item returns null for
        /// the whole list without writing the cache. On success, the items, now with imageUrl set,
        /// are saved to ticker.dat in the personal folder.
        /// </summary>
        async Task<List<tickerItem>> getTickerImages(string json)
        {
            StorageReference rootNode = getStorageRootNode();
            StorageReference tickerNode = rootNode.Child("ticker/");
            StorageReference imagesNode = tickerNode.Child("images/");

            List<tickerItem> items = JsonArrayObjects.Parse(json).ConvertAll(x => new tickerItem()
            {
                id = x.JsonTo<int>("id"),
                url = x.Get("url"),
                title = x.Get("title"),
                tags = x.Get("tags"),
                searchterm = x.Get("searchterm"),
                packid = x.JsonTo<int>("packid")
            });

            foreach (var item in items)
            {
                string fileName = string.Format("{0}.jpg", item.id);
                StorageReference fileNode = imagesNode.Child(fileName);

                downloadURL = null;

                fileNode.DownloadUrl.AddOnSuccessListener(this).AddOnFailureListener(this);

                int count = 0;

                while (downloadURL == null)
                {
                    await Task.Delay(50);

                    if (count > 600)
                    {
                        break;
                    }

                    count++;
                }

                if ((downloadURL == null) || (downloadURL == string.Empty))
                {
                    return null;
                }

                item.imageUrl = downloadURL;
            }

            string documents = System.Environment.GetFolderPath(System.Environment.SpecialFolder.Personal);
            string filename = System.IO.Path.Combine(documents, "ticker.dat");

            // getTickerItems reads this cache on later calls; whether it exists decides if they
            // fetch first or return at once.
            System.IO.File.WriteAllText(filename, JsonConvert.SerializeObject(items));

            return items;
        }

        void setTickerDate()
        {
            DateTime dateCheck = DateTime.Now;
            tickerDateString = dateCheck.ToString("yyyy-MM-dd");
        }

        /// <summary>
        /// An empty or unparseable stored date gives DateTime.MinValue.
        /// </summary>
        DateTime getTickerDate()
        {
            DateTime myDateVar;
            System.DateTime.TryParseExact(tickerDateString, "yyyy-MM-dd", CultureInfo.InvariantCulture, DateTimeStyles.None, out myDateVar);
            return myDateVar;
        }

        /// <summary>
        /// Backdates the stored fetch day by a month, so the next getTickerItems with a cached file
        /// finds it more than 7 days old and refreshes in the background.
        /// </summary>
        public void resetTicker()
        {
            DateTime myDateVar = DateTime.Now;
            myDateVar = myDateVar.AddMonths(-1);
            tickerDateString = myDateVar.ToString("yyyy-MM-dd");
        }

        /// <summary>
        /// Without a cache file, it waits for a full fetch and returns it, which may be null. With
        /// one, it returns the cached list at once and, when the last fetch is more than 7 days
        /// old, refreshes in the background and sets App.newTickerData when done. Example: fetched
        /// 8 days ago, plus 7 is yesterday, so a refresh starts; fetched 7 days ago, plus 7 is
        /// today, so no refresh starts.
        /// </summary>
        public async Task<List<tickerItem>> getTickerItems()
        {
            string documentsPath = System.Environment.GetFolderPath(System.Environment.SpecialFolder.Personal);
            string localFilename = "ticker.dat";
            string localPath = System.IO.Path.Combine(documentsPath, localFilename);

            if (!(System.IO.File.Exists(localPath)))
            {
                bRefreshingTicker = true;

                List<tickerItem> tickerData = await getTickerData();

                // The fetch day is recorded even when getTickerData returned null.
                setTickerDate();

                bRefreshingTicker = false;

                return tickerData;
            }
            else
            {
                string tickerJson = System.IO.File.ReadAllText(localPath);

                List<tickerItem> tickerData;

                try
                {
                    tickerData = JsonConvert.DeserializeObject<List<tickerItem>>(tickerJson);
                }
                catch (System.Exception)
                {
                    // An unreadable cache returns null to the caller but still goes through the
                    // refresh check below.
                    tickerData = null;
                }

                if (!(bRefreshingTicker))
                {
                    bRefreshingTicker = true;

                    // A missing fetch day is set to today, so an existing cache without a date
                    // waits 7 days before refreshing.
                    if ((tickerDateString == null) || (tickerDateString.Length < 4))
                    {
                        setTickerDate();
                    }

                    DateTime myDateVar = getTickerDate();
                    myDateVar = myDateVar.AddDays(7);

                    if (myDateVar.Date < DateTime.Now.Date)
                    {
                        Task myTask = Task.Run(async () =>
                        {
                            await Task.Yield();

                            await getTickerData();

                            setTickerDate();

                            bRefreshingTicker = false;
                            App.newTickerData = true;
                        });
                    }
                    else
                    {
                        bRefreshingTicker = false;
                    }
                }

                return tickerData;
            }
        }

        /// <summary>
        /// Empty rather than null lets the polling loops stop at once and treat the request as
        /// failed.
        /// </summary>
        public void OnFailure(Java.Lang.Exception e)
        {
            Log.WriteLine(LogPriority.Debug, "storage", "Failed:" + e);
            downloadURL = string.Empty;
        }

        /// <summary>
        /// result is the download Uri; its text is the URL the polling loops are waiting for.
        /// </summary>
        public void OnSuccess(Java.Lang.Object result)
        {
            downloadURL = result.ToString();
        }

        public void requestPush()
        {
        }

        /// <summary>
        /// Looks up the download URL of ticker/ticker.json with the same 50 ms polling as
        /// getTickerImages, then downloads the text synchronously as UTF-8 with WebClient and hands
        /// it on for the image lookups. A failed lookup, or any exception during the download or
        /// image processing, returns null.
        /// </summary>
        async Task<List<tickerItem>> getTickerData()
        {
            StorageReference rootNode = getStorageRootNode();
            StorageReference tickerNode = rootNode.Child("ticker/");
            StorageReference jsonFile = tickerNode.Child("ticker.json");

            await Task.Yield();

            downloadURL = null;

            jsonFile.DownloadUrl.AddOnSuccessListener(this).AddOnFailureListener(this);

            int count = 0;

            while (downloadURL == null)
            {
                await Task.Delay(50);

                if (count > 600)
                {
                    break;
                }

                count++;
            }

            if ((downloadURL == null) || (downloadURL == string.Empty))
            {
                return null;
            }

            var webClient = new System.Net.WebClient();
            var url = new System.Uri(downloadURL);

            webClient.Encoding = Encoding.UTF8;

            try
            {
                string tickerInfo = webClient.DownloadString(downloadURL);

                List<tickerItem> returnList = await getTickerImages(tickerInfo);

                return returnList;
            }
            catch (System.Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// Looks for an Android drawable named after the image's file name, lowercased and without
        /// directory or extension; for example, "Images/Pasta_Bake.jpg" is looked up as
        /// "pasta_bake". GetIdentifier returns 0 when there is no such resource.
        /// </summary>
        public bool DoesImageExist(string image)
        {
            Context cont = global::Android.App.Application.Context;

            global::Android.Content.Res.Resources res = cont.Resources;

            string resourceName = System.IO.Path.GetFileNameWithoutExtension(image).ToLower();
            int id = res.GetIdentifier(resourceName, "drawable", cont.PackageName);

            if (id == 0)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Returns the full path when a downloaded copy exists in the personal folder, and
        /// otherwise just the bare name, such as "fullImage37.jpg" for recipe 37. "F0" on an int
        /// adds no decimals.
        /// </summary>
        public string pathForRecipe(int recipeId)
        {
            string documents = System.Environment.GetFolderPath(System.Environment.SpecialFolder.Personal);

            string fileName = string.Format("fullImage{0}.jpg", recipeId.ToString("F0"));

            string filename = System.IO.Path.Combine(documents, fileName);

            if (!(System.IO.File.Exists(filename)))
            {
                return fileName;
            }

            return filename;
        }

        /// <summary>
        /// Prefers a downloaded obtetixnts.json in the personal folder. If that is missing or fails
        /// to read or deserialize, it falls back to the copy bundled as a raw resource, and if that
        /// also fails it returns an empty list. Disposing the StreamReader also closes the
        /// FileStream it wraps.
        /// </summary>
        public List<MasterObtetixntDetails> GetMasterObtetixnts()
        {
            List<MasterObtetixntDetails> ingreds;

            bool bHasLoadedDynamic = false;

            string documents = System.Environment.GetFolderPath(System.Environment.SpecialFolder.Personal);

            string obtetixntsJSON = "obtetixnts.json";
            string filename = System.IO.Path.Combine(documents, obtetixntsJSON);

            if (System.IO.File.Exists(filename))
            {
                try
                {
                    System.IO.FileStream fs = new System.IO.FileStream(filename, System.IO.FileMode.Open);

                    string body;

                    using (StreamReader sr = new StreamReader(fs))
                    {
                        body = sr.ReadToEnd();
                    }

                    ingreds = JsonConvert.DeserializeObject<List<MasterObtetixntDetails>>(body);

                    bHasLoadedDynamic = true;

                    return ingreds;
                }
                catch (System.Exception)
                {
                    bHasLoadedDynamic = false;
                }
            }

            if (!(bHasLoadedDynamic))
            {
                global::Android.App.Activity currentContext = Plugin.CurrentActivity.CrossCurrentActivity.Current.Activity;

                try
                {

                    Context cont = global::Android.App.Application.Context;

                    Stream localJsonStr = cont.Resources.OpenRawResource(Resource.Raw.obtetixnts);

                    string result = string.Empty;

                    using (StreamReader sr = new StreamReader(localJsonStr))
                    {
                        result = sr.ReadToEnd();
                    }

                    ingreds = JsonConvert.DeserializeObject<List<MasterObtetixntDetails>>(result);

                    bHasLoadedDynamic = true;

                }
                catch (System.Exception)
                {
                    bHasLoadedDynamic = false;
                    ingreds = new List<MasterObtetixntDetails>();
                }

                return ingreds;
            }

            return new List<MasterObtetixntDetails>();
        }
    }
}
