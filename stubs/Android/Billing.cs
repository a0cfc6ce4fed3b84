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
        ServiceDisconnected = -1, Ok = 0, UserCancelled = 1, ServiceUnavailable = 2, BillingUnavailable = 3, ItemUnavailable = 4,
        DeveloperError = 5, Error = 6, ItemAlreadyOwned = 7, ItemNotOwned = 8
    }

    public enum PurchaseState
    {
        UnspecifiedState = 0, Purchased = 1, Pending = 2
    }

    public class BillingResult : Java.Lang.Object
    {
        internal BillingResult(BillingResponseCode code, string message = "")
        {
            ResponseCode = code;
            DebugMessage = message;
        }

        public BillingResponseCode ResponseCode { get; }
        public string DebugMessage { get; }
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
        public PurchaseState PurchaseState => PurchaseState.Purchased;
    }

    public class SkuDetailsParams : Java.Lang.Object
    {
        public IList<string> SkusList { get; private set; }
        public string SkuType { get; private set; }

        public static Builder NewBuilder() => new Builder();

        public class Builder : Java.Lang.Object
        {
            readonly SkuDetailsParams p = new SkuDetailsParams();

            public Builder SetSkusList(IList<string> skus) { p.SkusList = skus; return this; }
            public Builder SetType(string type) { p.SkuType = type; return this; }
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
        void OnBillingServiceDisconnected();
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
        public static Dictionary<string, SkuDetails> Catalog { get; } = new Dictionary<string, SkuDetails>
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

        static readonly BillingResult Disconnected = new BillingResult(BillingResponseCode.ServiceDisconnected, "Billing service is not connected.");

        public bool IsReady { get; private set; }

        public static Builder NewBuilder(Context context) => new Builder();

        public void StartConnection(IBillingClientStateListener stateListener)
        {
            IsReady = true;
            stateListener?.OnBillingSetupFinished(new BillingResult(BillingResponseCode.Ok));
        }

        public Task<QuerySkuDetailsResult> QuerySkuDetailsAsync(SkuDetailsParams skuParams)
        {
            var found = (skuParams.SkusList ?? new List<string>()).Where(Catalog.ContainsKey).Select(s => Catalog[s]).ToList();
            return Task.FromResult(IsReady ? new QuerySkuDetailsResult(new BillingResult(BillingResponseCode.Ok), found) : new QuerySkuDetailsResult(Disconnected, null));
        }

        public Task<QueryPurchasesResult> QueryPurchasesAsync(string skuType)
        {
            var owned = Catalog.Keys.Where(IsPurchased).Select(s => new Purchase(s)).ToList();
            return Task.FromResult(IsReady ? new QueryPurchasesResult(new BillingResult(BillingResponseCode.Ok), owned) : new QueryPurchasesResult(Disconnected, new List<Purchase>()));
        }

        public BillingResult LaunchBillingFlow(Activity activity, BillingFlowParams flowParams)
        {
            var sku = flowParams.SkuDetails?.Sku;
            if (!IsReady)
            {
                return Disconnected;
            }
            if (sku == null || !Catalog.ContainsKey(sku))
            {
                return new BillingResult(BillingResponseCode.ItemUnavailable, "The requested product is not available for purchase.");
            }
            if (IsPurchased(sku))
            {
                listener?.OnPurchasesUpdated(new BillingResult(BillingResponseCode.Ok), new List<Purchase> { new Purchase(sku) });
            }
            else
            {
                listener?.OnPurchasesUpdated(new BillingResult(BillingResponseCode.UserCancelled, "User canceled the purchase flow."), null);
            }
            return new BillingResult(BillingResponseCode.Ok);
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
