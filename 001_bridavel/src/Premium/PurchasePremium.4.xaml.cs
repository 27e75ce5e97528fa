using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Xamarin.Essentials;
using Plugin.InAppBilling;
using Plugin.InAppBilling.Abstractions;
using Plugin.Settings;
using Newtonsoft.Json.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using bridavel;

namespace bridavel.Premium
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PurchasePremium : ContentPage
    {
        public class Verify : IInAppBillingVerifyPurchase
        {
            public Task<bool> VerifyPurchase(string signedData, string signature, string productId = null, string transactionId = null)
            {
                var store = string.Empty;
                switch (Device.RuntimePlatform)
                {
                    case "iOS":
                        store = "iTUNES";
                        break;
                    case "Android":
                        store = "PLAY";
                        break;
                }
                App.ParseMethods.StorePurchaseDetails(signedData, signature, productId, transactionId, store);
                return Task.FromResult(true);
            }
        }
    }
}
