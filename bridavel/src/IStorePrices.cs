/*
 * Store price lookups and purchases. Subscription prices come back as a double array, and buying a
 * subscription takes a month count.
 */
using System.Threading.Tasks;

namespace bridavel
{
    public interface IStorePrices
    {
        Task<double> BurblePrice();

        string BurbleCurrency();

        Task<double[]> SubscriptionPrices();

        string SubscriptionCurrency();

        Task<bool> PurchaseBurble();

        Task<bool> PurchaseSubscription(int months);
    }
}
