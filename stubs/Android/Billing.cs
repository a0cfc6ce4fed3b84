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
        internal BillingResult(BillingResponseCode code, string message)
        {
            ResponseCode = code;
            DebugMessage = message;
        }

        public BillingResponseCode ResponseCode { get; }

        public string DebugMessage { get; }
    }

    public class SkuDetails : Java.Lang.Object
    {
        public SkuDetails(string sku, string price, string title, string description)
        {
            Sku = sku;
            Price = price;
            Title = title;
            Description = description;
        }

        public string Sku { get; }
        public string Price { get; }
        public string Title { get; }
        public string Description { get; }
        public string Type => BillingClient.SkuType.Inapp;
    }

    public class Purchase : Java.Lang.Object
    {
        internal Purchase(string sku)
        {
            Skus = new List<string> { sku };
            PurchaseToken = System.Guid.NewGuid().ToString("N");
        }

        public IList<string> Skus { get; }
        public string PurchaseToken { get; }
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

            public Builder SetSkusList(IList<string> skus)
            {
                p.SkusList = skus;
                return this;
            }

            public Builder SetType(string type)
            {
                p.SkuType = type;
                return this;
            }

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

            public Builder SetSkuDetails(SkuDetails details)
            {
                p.SkuDetails = details;
                return this;
            }

            public BillingFlowParams Build() => p;
        }
    }

    public class QuerySkuDetailsResult
    {
        public QuerySkuDetailsResult(BillingResult result, IList<SkuDetails> details)
        {
            Result = result;
            SkuDetails = details;
        }

        public BillingResult Result { get; }
        public IList<SkuDetails> SkuDetails { get; }
    }

    public class QueryPurchasesResult
    {
        public QueryPurchasesResult(BillingResult result, IList<Purchase> purchases)
        {
            Result = result;
            Purchases = purchases;
        }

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
            public const string Subs = "subs";
        }

        public static Dictionary<string, SkuDetails> Catalog { get; } = new Dictionary<string, SkuDetails>
        {
            ["POEMateSupporterPack"] = new SkuDetails("POEMateSupporterPack", "$2.99", "Supporter Pack",
                "Include: Save/Load Builds, Life/Mana/ES Summary, Pseudo Totals, Radius Jewels")
        };

        public static void MarkPurchased(string sku)
        {
            lock (purchased)
            {
                purchased.Add(sku);
            }
        }

        public static void ClearPurchases()
        {
            lock (purchased)
            {
                purchased.Clear();
            }
        }

        static bool IsPurchased(string sku)
        {
            lock (purchased)
            {
                return purchased.Contains(sku);
            }
        }

        public bool IsReady { get; private set; }

        public static Builder NewBuilder(Context context) => new Builder();

        public void StartConnection(IBillingClientStateListener stateListener)
        {
            IsReady = true;
            stateListener?.OnBillingSetupFinished(Result(BillingResponseCode.Ok, ""));
        }

        public void EndConnection() => IsReady = false;

        public Task<QuerySkuDetailsResult> QuerySkuDetailsAsync(SkuDetailsParams skuParams)
        {
            if (!IsReady)
            {
                return Task.FromResult(new QuerySkuDetailsResult(Disconnected(), null));
            }
            var found = (skuParams.SkusList ?? new List<string>()).Where(Catalog.ContainsKey).Select(s => Catalog[s]).ToList();
            return Task.FromResult(new QuerySkuDetailsResult(Result(BillingResponseCode.Ok, ""), found));
        }

        public Task<QueryPurchasesResult> QueryPurchasesAsync(string skuType)
        {
            if (!IsReady)
            {
                return Task.FromResult(new QueryPurchasesResult(Disconnected(), new List<Purchase>()));
            }
            var owned = Catalog.Keys.Where(IsPurchased).Select(s => new Purchase(s)).ToList();
            return Task.FromResult(new QueryPurchasesResult(Result(BillingResponseCode.Ok, ""), owned));
        }

        public BillingResult LaunchBillingFlow(Activity activity, BillingFlowParams flowParams)
        {
            if (!IsReady)
            {
                return Disconnected();
            }
            var sku = flowParams.SkuDetails?.Sku;
            if (sku == null || !Catalog.ContainsKey(sku))
            {
                return Result(BillingResponseCode.ItemUnavailable, "The requested product is not available for purchase.");
            }
            if (IsPurchased(sku))
            {
                listener?.OnPurchasesUpdated(Result(BillingResponseCode.Ok, ""), new List<Purchase> { new Purchase(sku) });
            }
            else
            {
                listener?.OnPurchasesUpdated(Result(BillingResponseCode.UserCancelled, "User canceled the purchase flow."), null);
            }
            return Result(BillingResponseCode.Ok, "");
        }

        static BillingResult Result(BillingResponseCode code, string message) => new BillingResult(code, message);

        static BillingResult Disconnected() => Result(BillingResponseCode.ServiceDisconnected, "Billing service is not connected.");

        public class Builder : Java.Lang.Object
        {
            readonly BillingClient client = new BillingClient();

            public Builder SetListener(IPurchasesUpdatedListener listener)
            {
                client.listener = listener;
                return this;
            }

            public Builder EnablePendingPurchases() => this;

            public BillingClient Build() => client;
        }
    }
}
