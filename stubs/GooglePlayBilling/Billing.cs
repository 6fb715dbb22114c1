// Stand-in for Google Play Billing (Xamarin.Android.Google.BillingClient: Android.BillingClient.Api). It connects,
// lists the requested products with a price, owns nothing, and every purchase ends unpaid: the user cancels.
// All callbacks come later on the main thread.
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Content;

namespace Android.BillingClient.Api
{
    /// <summary>
    /// This enum has fewer codes than Play Billing, which also has ServiceTimeout,
    /// FeatureNotSupported and NetworkError. This stub itself only ever returns Ok, UserCanceled
    /// and ItemNotOwned.
    /// </summary>
    public enum BillingResponseCode
    {
        ServiceDisconnected = -1,
        Ok = 0,
        UserCanceled = 1,
        ServiceUnavailable = 2,
        BillingUnavailable = 3,
        ItemUnavailable = 4,
        DeveloperError = 5,
        Error = 6,
        ItemAlreadyOwned = 7,
        ItemNotOwned = 8,
    }

    public enum PurchaseState
    {
        UnspecifiedState = 0,
        Purchased = 1,
        Pending = 2,
    }

    public interface IBillingClientStateListener
    {
        void OnBillingSetupFinished(BillingResult result);

        void OnBillingServiceDisconnected();
    }

    public interface IPurchasesUpdatedListener
    {
        void OnPurchasesUpdated(BillingResult result, IList<Purchase> purchases);
    }

    public interface IProductDetailsResponseListener
    {
        void OnProductDetailsResponse(BillingResult result, IList<ProductDetails> productDetailsList);
    }

    public interface IConsumeResponseListener
    {
        void OnConsumeResponse(BillingResult result, string purchaseToken);
    }

    public interface IAcknowledgePurchaseResponseListener
    {
        void OnAcknowledgePurchaseResponse(BillingResult result);
    }

    public sealed class BillingResult : Java.Lang.Object
    {
        public BillingResult(BillingResponseCode responseCode, string debugMessage)
        {
            ResponseCode = responseCode;
            DebugMessage = debugMessage;
        }

        public BillingResponseCode ResponseCode { get; }

        public string DebugMessage { get; }

        public override string ToString() => $"Response Code: {ResponseCode}, Debug Message: {DebugMessage}";
    }

    public sealed class QueryPurchasesResult : Java.Lang.Object
    {
        public QueryPurchasesResult(BillingResult result, IList<Purchase> purchases)
        {
            Result = result;
            Purchases = purchases;
        }

        public BillingResult Result { get; }

        public IList<Purchase> Purchases { get; }
    }

    public abstract class BillingClient : Java.Lang.Object
    {
        public static class ProductType
        {
            public const string Inapp = "inapp";
            public const string Subs = "subs";
        }

        public abstract bool IsReady { get; }

        public abstract void StartConnection(IBillingClientStateListener listener);

        public abstract void EndConnection();

        public abstract System.Threading.Tasks.Task<QueryPurchasesResult> QueryPurchasesAsync(QueryPurchasesParams queryPurchasesParams);

        public abstract void QueryProductDetails(QueryProductDetailsParams queryParams, IProductDetailsResponseListener listener);

        public abstract BillingResult LaunchBillingFlow(App.Activity activity, BillingFlowParams billingFlowParams);

        public abstract void Consume(ConsumeParams consumeParams, IConsumeResponseListener listener);

        public abstract void AcknowledgePurchase(AcknowledgePurchaseParams acknowledgeParams, IAcknowledgePurchaseResponseListener listener);

        public static Builder NewBuilder(Context context) => new Builder(context);

        public sealed class Builder : Java.Lang.Object
        {
            private readonly Context _context;
            private IPurchasesUpdatedListener _listener;

            internal Builder(Context context)
            {
                _context = context;
            }

            public Builder EnablePendingPurchases() => this;

            public Builder SetListener(IPurchasesUpdatedListener listener)
            {
                _listener = listener;
                return this;
            }

            /// <summary>
            /// The stub ignores the context, accepts a null listener and never asks for
            /// EnablePendingPurchases, which does nothing here. Play Billing's Build throws when no
            /// purchases listener is set or when pending purchases were not enabled.
            /// </summary>
            public BillingClient Build() => new PlayBillingClient(_listener);
        }

        /// <summary>The store as a user sees it who opens the purchase sheet and cancels.</summary>
        private sealed class PlayBillingClient : BillingClient
        {
            private readonly IPurchasesUpdatedListener _purchasesUpdatedListener;
            private volatile bool _isReady;

            public PlayBillingClient(IPurchasesUpdatedListener purchasesUpdatedListener)
            {
                _purchasesUpdatedListener = purchasesUpdatedListener;
            }

            private static BillingResult Ok => new BillingResult(BillingResponseCode.Ok, string.Empty);

            private static void Post(Action action) => new OS.Handler(OS.Looper.MainLooper).Post(action);

            public override bool IsReady => _isReady;

            /// <summary>
            /// This never fails and never calls OnBillingServiceDisconnected, which the library
            /// calls when the connection to the Play service is lost.
            /// </summary>
            public override void StartConnection(IBillingClientStateListener listener)
            {
                Post(() =>
                {
                    _isReady = true;
                    listener.OnBillingSetupFinished(Ok);
                });
            }

            public override void EndConnection()
            {
                _isReady = false;
            }

            public override System.Threading.Tasks.Task<QueryPurchasesResult> QueryPurchasesAsync(QueryPurchasesParams queryPurchasesParams) =>
                System.Threading.Tasks.Task.FromResult(new QueryPurchasesResult(Ok, new List<Purchase>()));

            public override void QueryProductDetails(QueryProductDetailsParams queryParams, IProductDetailsResponseListener listener)
            {
                // Every requested id gets details, of whatever type. The library leaves out
                // products that are not set up for the app.
                IList<ProductDetails> details = queryParams.ProductList.Select(product => new ProductDetails(product.ProductId, product.ProductType)).ToList();
                Post(() => listener.OnProductDetailsResponse(Ok, details));
            }

            /// <summary>
            /// The activity is ignored here. The library starts Play's purchase screen from it.
            /// </summary>
            public override BillingResult LaunchBillingFlow(App.Activity activity, BillingFlowParams billingFlowParams)
            {
                string products = string.Join(", ", billingFlowParams.ProductDetailsParamsList.Select(p => p.ProductDetails.ProductId));
                Console.WriteLine($"[billing] purchase sheet for {products}: cancelled, nothing paid");
                Post(() => _purchasesUpdatedListener?.OnPurchasesUpdated(new BillingResult(BillingResponseCode.UserCanceled, "User canceled"), null));
                return Ok;
            }

            public override void Consume(ConsumeParams consumeParams, IConsumeResponseListener listener)
            {
                // Gives ItemNotOwned for any token, even one from a real purchase. With Play, the
                // token of an owned purchase is consumed with Ok.
                Post(() => listener.OnConsumeResponse(new BillingResult(BillingResponseCode.ItemNotOwned, "Item not owned"), consumeParams.PurchaseToken));
            }

            public override void AcknowledgePurchase(AcknowledgePurchaseParams acknowledgeParams, IAcknowledgePurchaseResponseListener listener)
            {
                Post(() => listener.OnAcknowledgePurchaseResponse(new BillingResult(BillingResponseCode.ItemNotOwned, "Item not owned")));
            }
        }
    }

    public sealed class QueryProductDetailsParams : Java.Lang.Object
    {
        private QueryProductDetailsParams(IList<Product> productList)
        {
            ProductList = productList;
        }

        public IList<Product> ProductList { get; }

        public static Builder NewBuilder() => new Builder();

        public sealed class Builder : Java.Lang.Object
        {
            private IList<Product> _productList = new List<Product>();

            public Builder SetProductList(IList<Product> productList)
            {
                _productList = productList;
                return this;
            }

            public QueryProductDetailsParams Build() => new QueryProductDetailsParams(_productList);
        }

        public sealed class Product : Java.Lang.Object
        {
            private Product(string productId, string productType)
            {
                ProductId = productId;
                ProductType = productType;
            }

            public string ProductId { get; }

            public string ProductType { get; }

            public static Builder NewBuilder() => new Builder();

            public sealed class Builder : Java.Lang.Object
            {
                private string _productId;
                private string _productType;

                public Builder SetProductId(string productId)
                {
                    _productId = productId;
                    return this;
                }

                public Builder SetProductType(string productType)
                {
                    _productType = productType;
                    return this;
                }

                public Product Build() => new Product(_productId, _productType);
            }
        }
    }

    public sealed class QueryPurchasesParams : Java.Lang.Object
    {
        private QueryPurchasesParams(string productType)
        {
            ProductType = productType;
        }

        public string ProductType { get; }

        public static Builder NewBuilder() => new Builder();

        public sealed class Builder : Java.Lang.Object
        {
            private string _productType;

            public Builder SetProductType(string productType)
            {
                _productType = productType;
                return this;
            }

            public QueryPurchasesParams Build() => new QueryPurchasesParams(_productType);
        }
    }

    public sealed class BillingFlowParams : Java.Lang.Object
    {
        private BillingFlowParams(IList<ProductDetailsParams> productDetailsParamsList)
        {
            ProductDetailsParamsList = productDetailsParamsList;
        }

        public IList<ProductDetailsParams> ProductDetailsParamsList { get; }

        public static Builder NewBuilder() => new Builder();

        public sealed class Builder : Java.Lang.Object
        {
            private IList<ProductDetailsParams> _list = new List<ProductDetailsParams>();

            public Builder SetProductDetailsParamsList(IList<ProductDetailsParams> productDetailsParamsList)
            {
                _list = productDetailsParamsList;
                return this;
            }

            public BillingFlowParams Build() => new BillingFlowParams(_list);
        }

        public sealed class ProductDetailsParams : Java.Lang.Object
        {
            private ProductDetailsParams(ProductDetails productDetails)
            {
                ProductDetails = productDetails;
            }

            public ProductDetails ProductDetails { get; }

            public static Builder NewBuilder() => new Builder();

            public sealed class Builder : Java.Lang.Object
            {
                private ProductDetails _productDetails;

                public Builder SetProductDetails(ProductDetails productDetails)
                {
                    _productDetails = productDetails;
                    return this;
                }

                public ProductDetailsParams Build() => new ProductDetailsParams(_productDetails);
            }
        }
    }

    public sealed class ConsumeParams : Java.Lang.Object
    {
        private ConsumeParams(string purchaseToken)
        {
            PurchaseToken = purchaseToken;
        }

        public string PurchaseToken { get; }

        public static Builder NewBuilder() => new Builder();

        public sealed class Builder : Java.Lang.Object
        {
            private string _purchaseToken;

            public Builder SetPurchaseToken(string purchaseToken)
            {
                _purchaseToken = purchaseToken;
                return this;
            }

            public ConsumeParams Build() => new ConsumeParams(_purchaseToken);
        }
    }

    public sealed class AcknowledgePurchaseParams : Java.Lang.Object
    {
        private AcknowledgePurchaseParams(string purchaseToken)
        {
            PurchaseToken = purchaseToken;
        }

        public string PurchaseToken { get; }

        public static Builder NewBuilder() => new Builder();

        public sealed class Builder : Java.Lang.Object
        {
            private string _purchaseToken;

            public Builder SetPurchaseToken(string purchaseToken)
            {
                _purchaseToken = purchaseToken;
                return this;
            }

            public AcknowledgePurchaseParams Build() => new AcknowledgePurchaseParams(_purchaseToken);
        }
    }

    /// <summary>A one-time product at 0.99 US dollars.</summary>
    public sealed class ProductDetails : Java.Lang.Object
    {
        /// <summary>
        /// Every product gets this same offer, subscriptions too. In the library the price comes
        /// from the app's Play Console setup, and GetOneTimePurchaseOfferDetails gives null for a
        /// subscription.
        /// </summary>
        private readonly OneTimePurchaseOfferDetails _offerDetails = new OneTimePurchaseOfferDetails("$0.99", "USD", 990000L);

        public ProductDetails(string productId, string productType)
        {
            ProductId = productId;
            ProductType = productType;
        }

        public string ProductId { get; }

        public string ProductType { get; }

        public OneTimePurchaseOfferDetails GetOneTimePurchaseOfferDetails() => _offerDetails;

        public sealed class OneTimePurchaseOfferDetails : Java.Lang.Object
        {
            public OneTimePurchaseOfferDetails(string formattedPrice, string priceCurrencyCode, long priceAmountMicros)
            {
                FormattedPrice = formattedPrice;
                PriceCurrencyCode = priceCurrencyCode;
                PriceAmountMicros = priceAmountMicros;
            }

            public string FormattedPrice { get; }

            public string PriceCurrencyCode { get; }

            public long PriceAmountMicros { get; }
        }
    }

    /// <summary>A purchase as Play reports it: its fields are read from the JSON it was signed over.</summary>
    public sealed class Purchase : Java.Lang.Object
    {
        public Purchase(string jsonPurchaseInfo, string signature)
        {
            OriginalJson = jsonPurchaseInfo;
            Signature = signature;
            using System.Text.Json.JsonDocument document = System.Text.Json.JsonDocument.Parse(jsonPurchaseInfo);
            System.Text.Json.JsonElement root = document.RootElement;
            OrderId = root.TryGetProperty("orderId", out var orderId) ? orderId.GetString() : null;
            PurchaseToken = root.TryGetProperty("purchaseToken", out var token) ? token.GetString() : root.TryGetProperty("token", out var token2) ? token2.GetString() : null;
            IsAcknowledged = root.TryGetProperty("acknowledged", out var acknowledged) && acknowledged.GetBoolean();
            Products = root.TryGetProperty("productIds", out var productIds)
                ? productIds.EnumerateArray().Select(p => p.GetString()).ToList()
                : root.TryGetProperty("productId", out var productId) ? new List<string> { productId.GetString() } : new List<string>();
            PurchaseState = root.TryGetProperty("purchaseState", out var state) && state.GetInt32() != 0
                ? (state.GetInt32() == 4 ? PurchaseState.Pending : PurchaseState.UnspecifiedState)
                : (root.TryGetProperty("purchaseState", out _) ? PurchaseState.Purchased : PurchaseState.UnspecifiedState);
        }

        public string OriginalJson { get; }

        public string Signature { get; }

        public string OrderId { get; }

        public string PurchaseToken { get; }

        public bool IsAcknowledged { get; }

        public IList<string> Products { get; }

        public PurchaseState PurchaseState { get; }
    }
}
