/*
 * Single contract gathering account sign-up, login and logout, purchase and subscription state,
 * free-use counters, user preferences, per-recipe servings, favourites, edited obtetixnts and
 * shopping-list items. Login-style calls return their result as a string. Most state queries are
 * synchronous bools or ints, while most purchase updates are awaited Tasks. Per-recipe values are
 * keyed by an int recipe id.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using bridavel.HealthModule;
using Xamarin.Forms;

namespace bridavel
{
    public interface IParseMethods
    {
        Task<List<tickerItem>> getTickerItems();

        void resetTicker();

        Task<string> SignUpUserAsync(User user);

        Task<string> LoginUserAsync(User user);
        Task<string> LoginAnonUser();

        bool IsUserAnon();

        bool IsUserLoggedIn();
        bool IsLoginDirect();

        Task LogoutAsync();

        string getParseUserID();

        void clearAllFavourites();
        void requestPush();

        bool doesUserHaveSubscription();

        void LogEvent(string message);

        bool HasUserPurchasedBurble();

        bool HasUserPurchasedLean();

        void saveDiscountCode(string discountCode);

        bool UserEmailSubscribedState();

        Task setUserEmailSubscribedState(bool subscribed);

        Task UserPurchasedLean(bool state);

        List<MasterObtetixntDetails> GetMasterObtetixnts();

        Task UserPurchasedBurble(bool state);

        bool showAdverts();

        Task<String> ForgotPassword(string emailaddress);

        Task refreshUser();

        Task UserPurchasedSubscription(bool state, int months);
        Task StoreSubscriptionEndDate(DateTime endDate);

        Task RefreshPurchasedSubscription(bool state);

        Task<string> ChangePassword(string newPassword);
        Task<string> ChangeEmailAddress(string newEmail);

        int getFreeEditRecipe();

        void setFreeEditRecipe(int value);

        int getFreeShoppingList();

        void setFreeShoppingList(int value);

        string getRecentsString();
        void setRecentsString(string newValue);

        int getGlobalFoodUnits();
        void setGlobalFoodUnits(int newValue);

        void testWrites();

        void storeNumServings(int recipeId, double servings);

        /// <summary>
        /// A caller-supplied fallback value is passed in alongside the recipe id.
        /// </summary>
        double numServingsForRecipe(int recipeId, double defaultValue);

        void setRecipeFavourite(int recipeId, bool isFav);

        bool IsRecipeFavourite(int recipeId);

        /// <summary>
        /// Takes separate metric and USA amount arrays alongside the obtetixnt ids, plus a
        /// force-default flag, and returns amounts keyed by int.
        /// </summary>
        Dictionary<int, double> GetRecipeObtetixnts(int recipeId, int foodUnits, int[] obtetixntIds,
            double[] metricObtetixnts, double[] usaObtetixnts, bool bForceDefault);

        /// <summary>
        /// Storing here and checking below both use the same recipe id and foodUnits pair, so one
        /// recipe can hold separate edits for each foodUnits value.
        /// </summary>
        void StoreRecipeObtetixnts(int recipeId, int foodUnits, Dictionary<int, double> obtetixnts);

        bool IsObtetixntsEdited(int recipeId, int foodUnits);

        void StoreTodoItem(TodoItem item);

        void DeleteTodoItem(TodoItem item);

        /// <summary>
        /// Shopping-list items come back keyed by string.
        /// </summary>
        Dictionary<string, TodoItem> GetLatestShoppingList();

        void StorePurchaseDetails(string signedData, string signature, string productId, string transactionId, string platform);

        void DailySubscriptionCheck();

        string pathForRecipe(int recipeId);
    }
}
