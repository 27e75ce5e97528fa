// Stand-in for Plugin.InAppBilling and the Play Store's billing service behind it. The store lists the
// products the code asks for, with prices, and answers unpaid: its purchase screen always answers
// Canceled, so every purchase fails as cancelled, and no purchase is ever found.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Plugin.InAppBilling.Abstractions;

namespace Plugin.InAppBilling.Abstractions
{
    public enum ItemType { InAppPurchase, Subscription }

    public enum PurchaseError
    {
        BillingUnavailable,
        AppStoreUnavailable,
        PaymentInvalid,
        PaymentNotAllowed,
        UserCancelled,
    }

    public class InAppBillingPurchaseException : Exception
    {
        public PurchaseError PurchaseError { get; }

        public InAppBillingPurchaseException(PurchaseError error, string message) : base(message)
        {
            PurchaseError = error;
        }
    }

    public class InAppBillingProduct
    {
        public string ProductId { get; set; }
        public string LocalizedPrice { get; set; }
    }

    public class InAppBillingPurchase
    {
        public string ProductId { get; set; }
        public DateTime TransactionDateUtc { get; set; }
    }

    public interface IInAppBillingVerifyPurchase
    {
        Task<bool> VerifyPurchase(string signedData, string signature, string productId = null, string transactionId = null);
    }

    public interface IInAppBilling
    {
        Task<bool> ConnectAsync(ItemType itemType = ItemType.InAppPurchase);
        Task DisconnectAsync();
        Task<IEnumerable<InAppBillingProduct>> GetProductInfoAsync(ItemType itemType, params string[] productIds);
        Task<InAppBillingPurchase> PurchaseAsync(string productId, ItemType itemType, string payload, IInAppBillingVerifyPurchase verifyPurchase = null);
        Task<IEnumerable<InAppBillingPurchase>> GetPurchasesAsync(ItemType itemType, IInAppBillingVerifyPurchase verifyPurchase = null);
    }
}

namespace Plugin.InAppBilling
{
    public static class CrossInAppBilling
    {
        static readonly Lazy<IInAppBilling> implementation = new Lazy<IInAppBilling>(() => new InAppBillingImplementation());
        public static bool IsSupported => true;
        public static IInAppBilling Current => implementation.Value;
    }

    public class InAppBillingImplementation : IInAppBilling
    {
        /// <summary>The request code of the store's purchase screen.</summary>
        public const int PurchaseRequestCode = 1001;
        /// <summary>The intent action of the store's purchase screen.</summary>
        public const string PurchaseAction = "com.android.vending.billing.PURCHASE";

        static TaskCompletionSource<Android.App.Result> pendingPurchase;
        static readonly object gate = new object();

        static InAppBillingImplementation()
        {
            // The store's purchase screen, another app's activity: the account has not paid, so it answers Canceled.
            AndroidStandIn.Host.ExternalActivities[PurchaseAction] = intent => Tuple.Create(Android.App.Result.Canceled, (Android.Content.Intent)null);
        }

        bool connected;

        public Task<bool> ConnectAsync(ItemType itemType = ItemType.InAppPurchase)
        {
            connected = true;
            return Task.FromResult(true);
        }

        public Task DisconnectAsync()
        {
            connected = false;
            return Task.CompletedTask;
        }

        /// <summary>The store's catalogue: subscriptions are the ids naming a number of months, the rest are one-off items.</summary>
        public Task<IEnumerable<InAppBillingProduct>> GetProductInfoAsync(ItemType itemType, params string[] productIds)
        {
            var list = (productIds ?? new string[0])
                .Where(id => !string.IsNullOrEmpty(id) && KindOf(id) == itemType)
                .Distinct()
                .Select(id => new InAppBillingProduct { ProductId = id, LocalizedPrice = PriceOf(id).ToString("C", PriceCulture()) })
                .ToList();
            return Task.FromResult<IEnumerable<InAppBillingProduct>>(list);
        }

        static int? MonthsOf(string id)
        {
            var s = id.ToLowerInvariant();
            var m = Regex.Match(s, @"(\d+)_?month");
            if (m.Success) return int.Parse(m.Groups[1].Value, CultureInfo.InvariantCulture);
            return null;
        }

        static ItemType KindOf(string id) => MonthsOf(id) != null ? ItemType.Subscription : ItemType.InAppPurchase;

        static decimal PriceOf(string id)
        {
            var months = MonthsOf(id);
            // A one-off item, unless the id names a number of months.
            decimal price = 4.99m;
            switch (months)
            {
                case 1: price = 3.99m; break;
                case 3: price = 9.99m; break;
                case 6: price = 17.99m; break;
                case 12: price = 29.99m; break;
            }
            var s = id.ToLowerInvariant();
            if (s.Contains("super")) price = Math.Round(price * 0.5m, 2);
            else if (s.Contains("discount")) price = Math.Round(price * 0.75m, 2);
            return price;
        }

        static CultureInfo PriceCulture()
        {
            var c = CultureInfo.CurrentCulture;
            return c.IsNeutralCulture || string.IsNullOrEmpty(c.Name) ? CultureInfo.GetCultureInfo("en-US") : c;
        }

        /// <summary>
        /// Opens the store's purchase screen for the product and waits for its answer (which comes back
        /// through the activity's OnActivityResult and HandleActivityResult). Unpaid, the screen is left
        /// without paying and the purchase fails as cancelled.
        /// </summary>
        public async Task<InAppBillingPurchase> PurchaseAsync(string productId, ItemType itemType, string payload, IInAppBillingVerifyPurchase verifyPurchase = null)
        {
            if (string.IsNullOrEmpty(productId)) throw new ArgumentNullException(nameof(productId));
            if (!connected) throw new InAppBillingPurchaseException(PurchaseError.BillingUnavailable, "Not connected to the billing service.");

            var intent = new Android.Content.Intent(PurchaseAction);
            intent.PutExtra("productId", productId);
            intent.PutExtra("payload", payload ?? string.Empty);

            var activity = Plugin.CurrentActivity.CrossCurrentActivity.Current.Activity ?? AndroidStandIn.Host.CurrentActivity;
            var pending = new TaskCompletionSource<Android.App.Result>();
            lock (gate)
            {
                pendingPurchase?.TrySetResult(Android.App.Result.Canceled);
                pendingPurchase = pending;
            }
            activity.StartActivityForResult(intent, PurchaseRequestCode);
            await pending.Task;
            throw new InAppBillingPurchaseException(PurchaseError.UserCancelled, "The purchase was not completed: no payment was made.");
        }

        /// <summary>The purchases the store holds for the account: none, as it has not paid.</summary>
        public Task<IEnumerable<InAppBillingPurchase>> GetPurchasesAsync(ItemType itemType, IInAppBillingVerifyPurchase verifyPurchase = null)
        {
            if (!connected) throw new InAppBillingPurchaseException(PurchaseError.BillingUnavailable, "Not connected to the billing service.");
            return Task.FromResult<IEnumerable<InAppBillingPurchase>>(new List<InAppBillingPurchase>());
        }

        /// <summary>The activity's results: the purchase screen's answer completes the purchase waiting for it.</summary>
        public static void HandleActivityResult(int requestCode, Android.App.Result resultCode, Android.Content.Intent data)
        {
            if (requestCode != PurchaseRequestCode) return;
            TaskCompletionSource<Android.App.Result> pending;
            lock (gate)
            {
                pending = pendingPurchase;
                pendingPurchase = null;
            }
            pending?.TrySetResult(resultCode);
        }
    }
}
