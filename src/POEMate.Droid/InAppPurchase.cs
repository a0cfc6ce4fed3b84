/*
 * Runs the supporter-pack store flows on Google Play Billing and reports their outcomes to the
 * shared code as MessagingCenter string messages. UpdatePrices and Purchase first look the product
 * up through QueryProduct, and Restore queries existing purchases. Purchase outcomes arrive in
 * OnPurchasesUpdated, which Purchase also calls itself when starting the flow fails. The Client
 * property builds and connects a billing client on demand.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Android.BillingClient.Api;
using Android.Provider;
using POEMate.Droid;
using Xamarin.Forms;

[assembly: Xamarin.Forms.Dependency(typeof(InAppPurchase))]

namespace POEMate.Droid
{
    public class InAppPurchase : Java.Lang.Object, IInAppPurchase, IPurchasesUpdatedListener, IBillingClientStateListener
    {
        const string SupporterPack = "POEMateSupporterPack";
        BillingClient client;

        BillingClient Client
        {
            get
            {
                if (client == null || !client.IsReady)
                {
                    client = BillingClient.NewBuilder(MainActivity.Current ?? Forms.Context).SetListener(this).EnablePendingPurchases().Build();
                    client.StartConnection(this);
                }
                return client;
            }
        }

        static void Send(string message, string text)
        {
            MessagingCenter.Send<Application, string>(Application.Current, message, text);
        }

        static string ErrorText(BillingResult result)
        {
            // When Play leaves DebugMessage empty, the text falls back to the response code.
            return string.IsNullOrEmpty(result.DebugMessage) ? "Billing error: " + result.ResponseCode : result.DebugMessage;
        }

        async System.Threading.Tasks.Task<SkuDetails> QueryProduct(string Product)
        {
            var query = SkuDetailsParams.NewBuilder().SetSkusList(new List<string> { Product }).SetType(BillingClient.SkuType.Inapp).Build();
            var result = await Client.QuerySkuDetailsAsync(query);
            // Null covers both a failed query and a result with no matching SKU; UpdatePrices then
            // sends nothing and Purchase reports the product as unavailable.
            return result.Result.ResponseCode == BillingResponseCode.Ok ? result.SkuDetails?.FirstOrDefault(p => p.Sku == Product) : null;
        }

        /// <summary>
        /// Nothing awaits an async void method, so exceptions must be caught inside it, or they
        /// would be raised on the synchronization context; here failures are only logged and no
        /// price message is sent.
        /// </summary>
        public async void UpdatePrices()
        {
            try
            {
                var details = await QueryProduct(SupporterPack);
                if (details != null)
                {
                    Send("SupporterPackPriceUpdate", details.Price);
                }
            }
            catch (Exception e)
            {
                Android.Util.Log.Warn("InAppPurchase", "{0}", e);
            }
        }

        public async void Purchase(string Product)
        {
            try
            {
                var details = await QueryProduct(Product);
                if (details == null)
                {
                    Send("SupporterPackPurchaseResults", "The product is not available");
                    return;
                }
                // The returned code only says whether the flow started, since the purchase outcome
                // comes later through OnPurchasesUpdated. When starting fails, the handler is
                // called directly with null purchases so the error still reaches the UI.
                var result = Client.LaunchBillingFlow(MainActivity.Current, BillingFlowParams.NewBuilder().SetSkuDetails(details).Build());
                if (result.ResponseCode != BillingResponseCode.Ok)
                {
                    OnPurchasesUpdated(result, null);
                }
            }
            catch (Exception e)
            {
                Send("SupporterPackPurchaseResults", e.Message);
            }
        }

        public void OnPurchasesUpdated(BillingResult result, IList<Purchase> purchases)
        {
            // Success needs an OK code and a supporter-pack purchase in the Purchased state; an OK
            // result without one, such as a pending purchase, sends no message.
            if (result.ResponseCode == BillingResponseCode.Ok && purchases != null && purchases.Any(p => p.Skus.Contains(SupporterPack) && p.PurchaseState == PurchaseState.Purchased))
            {
                Send("SupporterPackPurchaseResults", "Success");
            }
            else if (result.ResponseCode == BillingResponseCode.UserCancelled)
            {
                Send("SupporterPackPurchaseResults", "Canceled");
            }
            else if (result.ResponseCode != BillingResponseCode.Ok)
            {
                Send("SupporterPackPurchaseResults", ErrorText(result));
            }
        }

        public async void Restore(string Product)
        {
            try
            {
                var result = await Client.QueryPurchasesAsync(BillingClient.SkuType.Inapp);
                if (result.Result.ResponseCode != BillingResponseCode.Ok)
                {
                    Send("SupporterPackRestoreResults", ErrorText(result.Result));
                }
                else if (result.Purchases.Any(p => p.Skus.Contains(Product) && p.PurchaseState == PurchaseState.Purchased))
                {
                    Send("SupporterPackPurchaseResults", "Success");
                }
                else
                {
                    Send("SupporterPackRestoreResults", "No previous purchase of this product was found for your Google account");
                }
            }
            catch (Exception e)
            {
                Send("SupporterPackRestoreResults", e.Message);
            }
        }

        public string GetUDID()
        {
            return Settings.Secure.GetString((MainActivity.Current ?? Forms.Context).ContentResolver, Settings.Secure.AndroidId);
        }

        public void OnBillingSetupFinished(BillingResult result)
        {
        }

        public void OnBillingServiceDisconnected()
        {
            // Dropping the client makes the next Client access build and connect a new one.
            client = null;
        }
    }
}
