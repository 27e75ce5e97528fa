using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Plugin.InAppBilling;
using Plugin.InAppBilling.Abstractions;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace bridavel.Premium
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PurchasePremium : ContentPage
    {
        public async Task<List<InAppBillingPurchase>> WasItemPurchased(bool subscriptionPurchaseType)
        {
            List<InAppBillingPurchase> foundPurchases = new List<InAppBillingPurchase>();
            IInAppBilling billing = CrossInAppBilling.Current;
            ItemType typeToRestore;

            if (subscriptionPurchaseType)
            {
                typeToRestore = ItemType.Subscription;
            }
            else
            {
                typeToRestore = ItemType.InAppPurchase;
            }

            try
            {
                var connected = await billing.ConnectAsync(ItemType.InAppPurchase);
                if (!connected)
                {
                    //we are offline or can't connect, don't try to restore
                    await DisplayAlert("Connection Error", "Can not currently connect to the app store.", AppResources.OK);
                    return foundPurchases;
                }

                //check for previous purchases
                var purchases = await billing.GetPurchasesAsync(typeToRestore, new Verify());

                if (purchases != null)
                {
                    foreach (InAppBillingPurchase p in purchases)
                    {
                        foundPurchases.Add(p);
                    }
                }
                else
                {
                    //no purchases found
                    return foundPurchases;
                }

            }
            catch (InAppBillingPurchaseException purchaseEx)
            {
                await DisplayAlert(AppResources.Error_Message, this.InAppPurchaseErrorMessage(purchaseEx), AppResources.OK);
                return foundPurchases;
            }
            catch (Exception ex)
            {
                await DisplayAlert("Issue connecting", ex.Message, AppResources.OK);
                return foundPurchases;
            }
            finally
            {
                await billing.DisconnectAsync();
            }

            return foundPurchases;
        }
    }
}
