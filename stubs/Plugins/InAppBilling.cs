// Stand-in for Plugin.InAppBilling and the Play Store's billing service behind it. The store lists the
// products the code asks for, with prices, and answers unpaid: its purchase screen never completes a
// purchase and no purchase is ever found. Only a test may set InAppBillingImplementation.Paid.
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
        public string Name { get; set; }
        public string LocalizedPrice { get; set; }
        public string CurrencyCode { get; set; }
        public long MicrosPrice { get; set; }
    }

    public class InAppBillingPurchase
    {
        public string Id { get; set; }
        public string ProductId { get; set; }
        public string Payload { get; set; }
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

        /// <summary>Whether the store's account has paid. Unpaid unless a test sets it.</summary>
        public static bool Paid { get; set; }

        static TaskCompletionSource<Tuple<Android.App.Result, Android.Content.Intent>> pendingPurchase;
        static readonly List<InAppBillingPurchase> purchases = new List<InAppBillingPurchase>();
        static readonly object gate = new object();

        static InAppBillingImplementation()
        {
            // The store's purchase screen, another app's activity: it answers Ok with the order only when paid.
            AndroidStandIn.Host.ExternalActivities[PurchaseAction] = intent =>
            {
                if (!Paid) return Tuple.Create(Android.App.Result.Canceled, (Android.Content.Intent)null);
                var answer = new Android.Content.Intent();
                answer.PutExtra("productId", intent.GetStringExtra("productId"));
                answer.PutExtra("payload", intent.GetStringExtra("payload"));
                answer.PutExtra("orderId", "GPA." + Guid.NewGuid().ToString("N").Substring(0, 16));
                return Tuple.Create(Android.App.Result.Ok, answer);
            };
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

        /// <summary>The store's catalogue: subscriptions are the ids naming a number of months (or a year), the rest are one-off items.</summary>
        public Task<IEnumerable<InAppBillingProduct>> GetProductInfoAsync(ItemType itemType, params string[] productIds)
        {
            var list = (productIds ?? new string[0])
                .Where(id => !string.IsNullOrEmpty(id) && KindOf(id) == itemType)
                .Distinct()
                .Select(id => new InAppBillingProduct { ProductId = id, Name = id, LocalizedPrice = PriceOf(id).ToString("C", PriceCulture()), CurrencyCode = new RegionInfo(PriceCulture().Name).ISOCurrencySymbol, MicrosPrice = (long)(PriceOf(id) * 1000000) })
                .ToList();
            return Task.FromResult<IEnumerable<InAppBillingProduct>>(list);
        }

        static int? MonthsOf(string id)
        {
            var s = id.ToLowerInvariant();
            var m = Regex.Match(s, @"(\d+)_?month");
            if (m.Success) return int.Parse(m.Groups[1].Value, CultureInfo.InvariantCulture);
            if (s.Contains("oneyear") || s.Contains("twelve") || s.Contains("tweleve")) return 12;
            return null;
        }

        static ItemType KindOf(string id) => MonthsOf(id) != null ? ItemType.Subscription : ItemType.InAppPurchase;

        static decimal PriceOf(string id)
        {
            var months = MonthsOf(id);
            decimal price;
            switch (months)
            {
                case null: price = 4.99m; break;
                case 1: price = 3.99m; break;
                case 3: price = 9.99m; break;
                case 6: price = 17.99m; break;
                case 12: price = 29.99m; break;
                default: price = 3.99m * months.Value; break;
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

            Tuple<Android.App.Result, Android.Content.Intent> answer;
            var activity = Plugin.CurrentActivity.CrossCurrentActivity.Current.Activity ?? AndroidStandIn.Host.CurrentActivity;
            if (activity == null)
            {
                answer = AndroidStandIn.Host.ExternalActivities[PurchaseAction](intent);
            }
            else
            {
                var pending = new TaskCompletionSource<Tuple<Android.App.Result, Android.Content.Intent>>();
                lock (gate)
                {
                    pendingPurchase?.TrySetResult(Tuple.Create(Android.App.Result.Canceled, (Android.Content.Intent)null));
                    pendingPurchase = pending;
                }
                activity.StartActivityForResult(intent, PurchaseRequestCode);
                answer = await pending.Task;
            }

            if (answer.Item1 != Android.App.Result.Ok || answer.Item2 == null)
                throw new InAppBillingPurchaseException(PurchaseError.UserCancelled, "The purchase was not completed: no payment was made.");

            var purchase = new InAppBillingPurchase
            {
                Id = answer.Item2.GetStringExtra("orderId"),
                ProductId = answer.Item2.GetStringExtra("productId"),
                Payload = answer.Item2.GetStringExtra("payload"),
                TransactionDateUtc = DateTime.UtcNow,
            };
            if (verifyPurchase != null && !await verifyPurchase.VerifyPurchase(SignedData(purchase), string.Empty, purchase.ProductId, purchase.Id))
                return null;
            lock (gate) purchases.Add(purchase);
            return purchase;
        }

        static string SignedData(InAppBillingPurchase p) =>
            Newtonsoft.Json.JsonConvert.SerializeObject(new { orderId = p.Id, productId = p.ProductId, developerPayload = p.Payload });

        /// <summary>The purchases the store holds for the account: none unless paid.</summary>
        public async Task<IEnumerable<InAppBillingPurchase>> GetPurchasesAsync(ItemType itemType, IInAppBillingVerifyPurchase verifyPurchase = null)
        {
            if (!connected) throw new InAppBillingPurchaseException(PurchaseError.BillingUnavailable, "Not connected to the billing service.");
            List<InAppBillingPurchase> found;
            lock (gate) found = Paid ? purchases.Where(p => KindOf(p.ProductId) == itemType).ToList() : new List<InAppBillingPurchase>();
            var result = new List<InAppBillingPurchase>();
            foreach (var p in found)
                if (verifyPurchase == null || await verifyPurchase.VerifyPurchase(SignedData(p), string.Empty, p.ProductId, p.Id))
                    result.Add(p);
            return result;
        }

        /// <summary>The activity's results: the purchase screen's answer completes the purchase waiting for it.</summary>
        public static void HandleActivityResult(int requestCode, Android.App.Result resultCode, Android.Content.Intent data)
        {
            if (requestCode != PurchaseRequestCode) return;
            TaskCompletionSource<Tuple<Android.App.Result, Android.Content.Intent>> pending;
            lock (gate)
            {
                pending = pendingPurchase;
                pendingPurchase = null;
            }
            pending?.TrySetResult(Tuple.Create(resultCode, data));
        }
    }
}
