/*
 * The app's IStorePrices on Google Play billing (Plugin.InAppBilling): prices and currency symbols of
 * the telririo pack and the 1, 3, 6 and 12 month subscriptions as the store lists them, and their
 * purchase. A purchase counts only when the store completes it; its details are stored through
 * App.ParseMethods.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Plugin.InAppBilling;
using Plugin.InAppBilling.Abstractions;

namespace bridavel.Droid
{
    public class PurchaseMethods : IStorePrices
    {
        const string burbleProductId = "zennovex_telririo";
        /// <summary>
        /// subscriptionIds and subscriptionMonths are parallel arrays: the month count at index n
        /// selects the product id at index n in PurchaseSubscription.
        /// </summary>
        static readonly string[] subscriptionIds = { "zennovex_1month", "zennovex_3month", "zennovex_6month", "zennovex_12month" };
        static readonly int[] subscriptionMonths = { 1, 3, 6, 12 };

        /// <summary>
        /// Both currency fields stay empty until a price lookup finds a product, and each lookup
        /// that finds one overwrites the field.
        /// </summary>
        string burbleCurrency = string.Empty;
        string subscriptionCurrency = string.Empty;

        private static readonly PurchaseMethods purchaseInstance = new PurchaseMethods();

        public static PurchaseMethods Default
        {
            get
            {
                return purchaseInstance;
            }
        }

        public async Task<double> BurblePrice()
        {
            var products = await GetProducts(ItemType.InAppPurchase, new[] { burbleProductId });
            var product = products.FirstOrDefault(p => p.ProductId == burbleProductId);
            if (product == null)
            {
                // A product the store does not return is priced at 0, and burbleCurrency keeps its
                // previous value.
                return 0;
            }
            burbleCurrency = CurrencyOf(product);
            return PriceOf(product);
        }

        public string BurbleCurrency()
        {
            return burbleCurrency;
        }

        public async Task<double[]> SubscriptionPrices()
        {
            // Slots keep the value 0 for subscriptions the store does not return; their order
            // matches subscriptionIds.
            var prices = new double[subscriptionIds.Length];
            var products = await GetProducts(ItemType.Subscription, subscriptionIds);
            for (int n = 0; n < subscriptionIds.Length; n++)
            {
                var product = products.FirstOrDefault(p => p.ProductId == subscriptionIds[n]);
                if (product != null)
                {
                    prices[n] = PriceOf(product);
                    // Overwritten for each product found, so the symbol kept is the one from the
                    // last subscription found.
                    subscriptionCurrency = CurrencyOf(product);
                }
            }
            return prices;
        }

        public string SubscriptionCurrency()
        {
            return subscriptionCurrency;
        }

        public async Task<bool> PurchaseBurble()
        {
            return await Purchase(burbleProductId, ItemType.InAppPurchase);
        }

        public async Task<bool> PurchaseSubscription(int months)
        {
            // Only 1, 3, 6 or 12 match. For example, 6 gives index 2 and so the 6-month id, while
            // 2 returns false without contacting the store.
            int index = Array.IndexOf(subscriptionMonths, months);
            if (index < 0)
            {
                return false;
            }
            return await Purchase(subscriptionIds[index], ItemType.Subscription);
        }

        // The store gives each price as text in the phone's format, such as "£3.99" or "3,99 €": a
        // separator followed by one or two digits at the end is the decimal point, others group thousands.
        static double PriceOf(InAppBillingProduct product)
        {
            // Keeps only the run that starts at the first digit, so a currency symbol on either
            // side is dropped; a null price becomes an empty string.
            string number = Regex.Match(product.LocalizedPrice ?? string.Empty, @"\d[\d.,\s]*").Value.Trim();
            int point = number.LastIndexOfAny(new[] { '.', ',' });
            string whole = number;
            string fraction = string.Empty;
            // Traced: 1.299,00 has its last separator at index 5 with two digits after it, giving
            // whole 1.299 and fraction 00. In 1,299 three digits follow the comma, so the whole
            // text stays in whole.
            if (point >= 0 && number.Length - point - 1 <= 2)
            {
                whole = number.Substring(0, point);
                fraction = number.Substring(point + 1);
            }
            // Grouping separators and spaces are stripped, so 1.299 becomes 1299.
            whole = Regex.Replace(whole, @"[^\d]", string.Empty);
            double price;
            // With the trailing 0 the traces parse as 1299.000 and 1299.0, and a price with no
            // separator such as 12 parses as 12.0. A failed parse leaves price at 0.
            double.TryParse(whole + "." + fraction + "0", NumberStyles.Float, CultureInfo.InvariantCulture, out price);
            return price;
        }

        static string CurrencyOf(InAppBillingProduct product)
        {
            // Digits, separators and whitespace are removed and everything else remains, so £3.99
            // gives £ and 3,99 € gives €.
            return Regex.Replace(product.LocalizedPrice ?? string.Empty, @"[\d.,\s]", string.Empty);
        }

        async Task<InAppBillingProduct[]> GetProducts(ItemType itemType, string[] productIds)
        {
            var billing = CrossInAppBilling.Current;
            try
            {
                // A failed connection or any thrown error yields an empty array, so callers see
                // every product as missing rather than getting an exception.
                if (!await billing.ConnectAsync())
                {
                    return new InAppBillingProduct[0];
                }
                var products = await billing.GetProductInfoAsync(itemType, productIds);
                return products?.ToArray() ?? new InAppBillingProduct[0];
            }
            catch (Exception ex)
            {
                System.Console.Error.WriteLine("ERROR {0}", ex.Message);
                return new InAppBillingProduct[0];
            }
            finally
            {
                // Runs on every path, including after a failed connection, so each lookup ends by
                // disconnecting.
                await billing.DisconnectAsync();
            }
        }

        async Task<bool> Purchase(string productId, ItemType itemType)
        {
            var billing = CrossInAppBilling.Current;
            try
            {
                if (!await billing.ConnectAsync())
                {
                    return false;
                }
                // The Verify object from the shared code is passed to the billing plugin with the
                // purchase. A null purchase result counts as not bought.
                var purchase = await billing.PurchaseAsync(productId, itemType, "payload", new bridavel.Premium.PurchasePremium.Verify());
                return purchase != null;
            }
            catch (Exception ex)
            {
                // Any exception is logged and reported as false, the same as a failed connection.
                System.Console.Error.WriteLine("ERROR {0}", ex.Message);
                return false;
            }
            finally
            {
                await billing.DisconnectAsync();
            }
        }
    }
}
