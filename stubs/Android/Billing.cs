// Stand-in for Google Play Billing (Android.BillingClient.Api): answers unpaid, nothing is bought and restore finds nothing; only a test's own BillingClient.MarkPurchased call adds a purchase.
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Android.App;
using Android.Content;

namespace Android.BillingClient.Api
{
    public enum BillingResponseCode
    {
        Ok = 0, UserCancelled = 1
    }

    public enum PurchaseState
    {
        Purchased = 1
    }

    public class BillingResult : Java.Lang.Object
    {
        internal BillingResult(BillingResponseCode code) => ResponseCode = code;

        public BillingResponseCode ResponseCode { get; }
        /// <summary>
        /// Always empty here, unlike Play, whose results can carry a debug message.
        /// </summary>
        public string DebugMessage => "";
    }

    public class SkuDetails : Java.Lang.Object
    {
        public SkuDetails(string sku, string price) => (Sku, Price) = (sku, price);

        public string Sku { get; }
        public string Price { get; }
    }

    public class Purchase : Java.Lang.Object
    {
        internal Purchase(string sku) => Skus = new List<string> { sku };

        public IList<string> Skus { get; }
        /// <summary>
        /// Always Purchased here; Play can also report pending purchases.
        /// </summary>
        public PurchaseState PurchaseState => PurchaseState.Purchased;
    }

    public class SkuDetailsParams : Java.Lang.Object
    {
        public IList<string> SkusList { get; private set; }

        public static Builder NewBuilder() => new Builder();

        public class Builder : Java.Lang.Object
        {
            readonly SkuDetailsParams p = new SkuDetailsParams();

            public Builder SetSkusList(IList<string> skus) { p.SkusList = skus; return this; }
            /// <summary>
            /// Ignores the product type, which Play uses to choose between in-app products and
            /// subscriptions.
            /// </summary>
            public Builder SetType(string type) => this;
            public SkuDetailsParams Build() => p;
        }
    }

    public class BillingFlowParams : Java.Lang.Object
    {
        public SkuDetails SkuDetails { get; private set; }

        public static Builder NewBuilder() => new Builder();

        public class Builder : Java.Lang.Object
        {
            readonly BillingFlowParams p = new BillingFlowParams();

            public Builder SetSkuDetails(SkuDetails details) { p.SkuDetails = details; return this; }
            public BillingFlowParams Build() => p;
        }
    }

    public class QuerySkuDetailsResult
    {
        public QuerySkuDetailsResult(BillingResult result, IList<SkuDetails> details) => (Result, SkuDetails) = (result, details);

        public BillingResult Result { get; }
        public IList<SkuDetails> SkuDetails { get; }
    }

    public class QueryPurchasesResult
    {
        public QueryPurchasesResult(BillingResult result, IList<Purchase> purchases) => (Result, Purchases) = (result, purchases);

        public BillingResult Result { get; }
        public IList<Purchase> Purchases { get; }
    }

    public interface IPurchasesUpdatedListener
    {
        void OnPurchasesUpdated(BillingResult result, IList<Purchase> purchases);
    }

    public interface IBillingClientStateListener
    {
        void OnBillingSetupFinished(BillingResult result);
    }

    public class BillingClient : Java.Lang.Object
    {
        static readonly HashSet<string> purchased = new HashSet<string>();
        IPurchasesUpdatedListener listener;

        public static class SkuType
        {
            public const string Inapp = "inapp";
        }

        // The store's product list, as the Play Console would hold it.
        static readonly Dictionary<string, SkuDetails> Catalog = new Dictionary<string, SkuDetails>
        {
            ["POEMateSupporterPack"] = new SkuDetails("POEMateSupporterPack", "$2.99")
        };

        // Test-only: the user has paid for this product (purchase flows then succeed and restore finds it).
        public static void MarkPurchased(string sku)
        {
            lock (purchased) purchased.Add(sku);
        }

        public static void ClearPurchases()
        {
            lock (purchased) purchased.Clear();
        }

        static bool IsPurchased(string sku)
        {
            lock (purchased) return purchased.Contains(sku);
        }

        static BillingResult Ok => new BillingResult(BillingResponseCode.Ok);

        public bool IsReady { get; private set; }

        public static Builder NewBuilder(Context context) => new Builder();

        public void StartConnection(IBillingClientStateListener stateListener)
        {
            // Ready at once, with the setup callback run synchronously; Play connects in the
            // background and calls back later.
            IsReady = true;
            stateListener.OnBillingSetupFinished(Ok);
        }

        public Task<QuerySkuDetailsResult> QuerySkuDetailsAsync(SkuDetailsParams skuParams) =>
            Task.FromResult(new QuerySkuDetailsResult(Ok, skuParams.SkusList.Where(Catalog.ContainsKey).Select(s => Catalog[s]).ToList()));

        public Task<QueryPurchasesResult> QueryPurchasesAsync(string skuType) =>
            Task.FromResult(new QueryPurchasesResult(Ok, Catalog.Keys.Where(IsPurchased).Select(s => new Purchase(s)).ToList()));

        // Only products from QuerySkuDetailsAsync reach here: bought if a test marked them, else the user cancels.
        public BillingResult LaunchBillingFlow(Activity activity, BillingFlowParams flowParams)
        {
            var sku = flowParams.SkuDetails.Sku;
            // The listener runs before LaunchBillingFlow returns; in Play the result arrives after
            // the user leaves the purchase screen.
            if (IsPurchased(sku))
            {
                listener.OnPurchasesUpdated(Ok, new List<Purchase> { new Purchase(sku) });
            }
            else
            {
                listener.OnPurchasesUpdated(new BillingResult(BillingResponseCode.UserCancelled), null);
            }
            return Ok;
        }

        public class Builder : Java.Lang.Object
        {
            readonly BillingClient client = new BillingClient();

            public Builder SetListener(IPurchasesUpdatedListener listener) { client.listener = listener; return this; }
            public Builder EnablePendingPurchases() => this;
            public BillingClient Build() => client;
        }
    }
}
