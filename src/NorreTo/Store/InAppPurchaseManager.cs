/*
 * Manages Google Play in-app purchases through one shared instance. Initialize records which
 * product ids are consumable, builds the product list and a billing client, and starts a restore;
 * Resume repeats that restore. Billing calls first await EnsureConnectionAsync. A single listener
 * receives connection results and disconnects, and it either completes the pending connection task
 * or schedules a delayed reconnect with growing waits. Purchases from restores and from the
 * purchase flow both go through ProcessPurchasesAsync. It consumes consumables, acknowledges
 * unacknowledged durables, and reports purchases to the callback once the store confirms, or at
 * once when a purchase is already acknowledged.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

using Android.BillingClient.Api;
using Android.OS;
using Java.Interop;

using Microsoft.Xna.Framework;

using NorreTo.Diagnostics;
using NorreTo.Library;

namespace NorreTo.Store
{
	internal sealed class InAppPurchaseManager : IDisposable
	{
		/// <summary>
		/// Formatted prices that contain one of these symbols are shown as the store formats them.
		/// InAppPurchaseProduct rebuilds the others from the currency code and amount.
		/// </summary>
		internal static readonly char[] SupportedCurrencySymbols = ['$', '€', '£', '¥'];

		public static readonly InAppPurchaseManager Instance = new();

		public bool OfferRestorePurchases => true;

		private bool _initialized = false;
		private Handler? _handler;
		private readonly object _syncObject = new();
		private List<QueryProductDetailsParams.Product>? _products;
		private HashSet<string>? _consumableSkus;
		/// <summary>
		/// Order ids already reported after a successful consume, guarded by _syncObject, so a
		/// consume response for the same order reaches the callback only once.
		/// </summary>
		private HashSet<string>? _consumedOrderIds;
		private Action<InAppPurchase>? _purchaseCallback;
		private BillingClient? _billingClient;
		private InAppPurchaseListener? _listener;
		/// <summary>
		/// Connection attempt shared by callers of EnsureConnectionAsync; null when no such attempt
		/// is outstanding.
		/// </summary>
		private TaskCompletionSource<BillingResult>? _startConnectionTcs;
		/// <summary>
		/// Source awaited by the caller of PurchaseProductAsync; the next purchases-updated
		/// callback completes it and clears it.
		/// </summary>
		private TaskCompletionSource<InAppPurchaseResult>? _purchaseTcs;
		/// <summary>
		/// Delay before the next reconnect. It resets to the minimum after a successful connection
		/// and doubles after each scheduled retry, up to the maximum.
		/// </summary>
		private TimeSpan _retryConnectionWaitTime;

		private static readonly TimeSpan MinimumLoadRetryWaitTime = TimeSpan.FromSeconds(30);
		private static readonly TimeSpan MaximumLoadRetryWaitTime = TimeSpan.FromMinutes(5);

		private InAppPurchaseManager()
		{
		}

		private Android.App.Activity Context => Microsoft.Xna.Framework.Game.Activity;

		public void Initialize(IEnumerable<string> consumableProductIds, IEnumerable<string> durableProductIds, Action<InAppPurchase> purchaseCallback)
		{
			ArgumentNullException.ThrowIfNull(consumableProductIds);
			ArgumentNullException.ThrowIfNull(durableProductIds);
			ArgumentNullException.ThrowIfNull(purchaseCallback);

			// Repeated calls are ignored, so the product ids and callback from the first call stay
			// in effect.
			if (!_initialized)
			{
				_handler = new Handler(Looper.MainLooper!);
				_retryConnectionWaitTime = MinimumLoadRetryWaitTime;
				_consumableSkus = new(consumableProductIds);
				_products = [];
				// Consumable and durable ids are both queried as one-time in-app products. Only
				// membership in _consumableSkus later decides between consuming and acknowledging.
				foreach (string productId in consumableProductIds)
				{
					_products.Add(QueryProductDetailsParams.Product.NewBuilder().SetProductId(productId).SetProductType(BillingClient.ProductType.Inapp).Build()!);
				}
				foreach (string productId in durableProductIds)
				{
					_products.Add(QueryProductDetailsParams.Product.NewBuilder().SetProductId(productId).SetProductType(BillingClient.ProductType.Inapp).Build()!);
				}
				_consumedOrderIds = [];
				_purchaseCallback = purchaseCallback;
				_listener = new(this);
				_billingClient = BillingClient.NewBuilder(Context).EnablePendingPurchases().SetListener(_listener).Build()!;
				// Set before the restore starts, because RestorePurchasesAsync does nothing and
				// EnsureConnectionAsync throws while this is false.
				_initialized = true;

				// Failures are traced inside TryRestorePurchasesAsync and not rethrown.
				SafeAsync.Invoke(TryRestorePurchasesAsync());
			}
		}

		public void Dispose()
		{
#pragma warning disable CA1416
			_billingClient?.EndConnection();
#pragma warning restore CA1416
			_billingClient?.Dispose();
			_listener?.Dispose();
		}

		public void Resume()
		{
			SafeAsync.Invoke(TryRestorePurchasesAsync());
		}

		private async Task<bool> TryRestorePurchasesAsync()
		{
			bool result = false;
			try
			{
				await RestorePurchasesAsync();
				result = true;
			}
			catch (Exception ex)
			{
				Trace.Write(0x5DB4A5F4, ex);
			}
			return result;
		}

		public async Task RestorePurchasesAsync()
		{
			if (_initialized)
			{
				await EnsureConnectionAsync();
				var result = await _billingClient!.QueryPurchasesAsync(QueryPurchasesParams.NewBuilder().SetProductType(BillingClient.ProductType.Inapp)!.Build()!);
				IList<Purchase> purchases = result?.Purchases!;
				if (purchases != null)
				{
					await ProcessPurchasesAsync(purchases);
				}
			}
		}

		/// <summary>
		/// Returns at once when the client is ready. Otherwise it starts a connection only if none
		/// is pending, so concurrent callers all await the same task. Throws
		/// InvalidOperationException before Initialize.
		/// </summary>
		private Task EnsureConnectionAsync()
		{
			if (!_initialized)
			{
				throw new InvalidOperationException();
			}

			if (_billingClient!.IsReady)
			{
				return Task.CompletedTask;
			}

			var startConnectionTcs = _startConnectionTcs;
			if (startConnectionTcs is null)
			{
				startConnectionTcs = new TaskCompletionSource<BillingResult>();

				_startConnectionTcs = startConnectionTcs;
#pragma warning disable CA1416
				_billingClient.StartConnection(_listener);
#pragma warning restore CA1416
			}

			return startConnectionTcs.Task;
		}

#pragma warning disable CA1822

		/// <summary>
		/// A failure faults the pending connection task and schedules a retry unless the code is
		/// BillingUnavailable. The pending task is cleared in every case, so the next
		/// EnsureConnectionAsync starts a fresh attempt.
		/// </summary>
		private void OnConnectionResponse(BillingResult result)
		{
			var startConnectionTcs = _startConnectionTcs;
			if (result.ResponseCode == BillingResponseCode.Ok)
			{
				_retryConnectionWaitTime = MinimumLoadRetryWaitTime;
				startConnectionTcs?.SetResult(result);
			}
			else
			{
				startConnectionTcs?.SetException(new Exception(result.DebugMessage));

				if (result.ResponseCode != BillingResponseCode.BillingUnavailable)
				{
					RetryConnection();
				}
			}
			_startConnectionTcs = null;
		}

		private void OnDisconnected()
		{
			RetryConnection();
		}

		private void RetryConnection()
		{
			// The posted delay is the current wait before doubling. Starting at 30 seconds,
			// retries wait 30, 60, 120 and 240 seconds; then 480 is capped to 300, and every later
			// retry waits 5 minutes.
			_handler?.PostDelayed(Reconnect, (long)_retryConnectionWaitTime.TotalMilliseconds);

			_retryConnectionWaitTime *= 2;
			if (_retryConnectionWaitTime > MaximumLoadRetryWaitTime)
			{
				_retryConnectionWaitTime = MaximumLoadRetryWaitTime;
			}
		}

		/// <summary>
		/// Runs on the main looper after the delay and does nothing if the client connected in the
		/// meantime. Its result still arrives through OnConnectionResponse, which resets the wait
		/// or schedules the next retry.
		/// </summary>
		private void Reconnect()
		{
			if (!_initialized)
			{
				return;
			}

			if (_billingClient!.IsReady)
			{
				return;
			}

#pragma warning disable CA1416
			_billingClient.StartConnection(_listener);
#pragma warning restore CA1416
		}

		/// <summary>
		/// The listener settles this local source, so the await yields either the mapped products
		/// or an exception that carries the store's debug message.
		/// </summary>
		public async Task<IEnumerable<InAppPurchaseProduct>> GetProductsAsync()
		{
			TaskCompletionSource<IEnumerable<InAppPurchaseProduct>> tcs = new();

			QueryProductDetailsParams queryProductDetailsParams = QueryProductDetailsParams.NewBuilder().SetProductList(_products).Build()!;

			await EnsureConnectionAsync();
			_billingClient!.QueryProductDetails(queryProductDetailsParams, new ProductDetailsResponseListener(this, tcs));

			return await tcs.Task;
		}

		private void OnGetProductsResponse(BillingResult result, IList<ProductDetails> productDetailsList, TaskCompletionSource<IEnumerable<InAppPurchaseProduct>> tcs)
		{
			if (result.ResponseCode == BillingResponseCode.Ok)
			{
				List<InAppPurchaseProduct> purchaseProducts = new();
				foreach (var productDetails in productDetailsList)
				{
					InAppPurchaseProduct product = new(productDetails);
					purchaseProducts.Add(product);
				}
				tcs.SetResult(purchaseProducts);
			}
			else
			{
				tcs.SetException(new Exception(result.DebugMessage));
			}
		}

		/// <summary>
		/// Opens the store purchase screen and returns a task that completes when
		/// OnPurchasesUpdated reports back. Ok maps to InProgress, because ProcessPurchasesAsync
		/// hands the purchase to the callback later.
		/// </summary>
		public Task<InAppPurchaseResult> PurchaseProductAsync(InAppPurchaseProduct product)
		{
			ArgumentNullException.ThrowIfNull(product);

			List<BillingFlowParams.ProductDetailsParams> productDetailsParamsList =
			[
				BillingFlowParams.ProductDetailsParams.NewBuilder().SetProductDetails(product.ProductDetails).Build()!
			];
			BillingFlowParams billingFlowParams = BillingFlowParams.NewBuilder().SetProductDetailsParamsList(productDetailsParamsList)!.Build()!;

			TaskCompletionSource<InAppPurchaseResult> tcs = new();
			_purchaseTcs = tcs;
#pragma warning disable CA1416
			_billingClient!.LaunchBillingFlow(Context, billingFlowParams);
#pragma warning restore CA1416
			return tcs.Task;
		}

		private void OnPurchaseProductResponse(BillingResult result, IList<Purchase>? purchases)
		{
			InAppPurchaseResult purchaseResult;
			if (result.ResponseCode == BillingResponseCode.Ok)
			{
#pragma warning disable CS4014
				// Processing runs in the background; the returned result does not wait for the
				// consume or acknowledge.
				SafeAsync.Invoke(ProcessPurchasesAsync(purchases!));
#pragma warning restore CS4014
				purchaseResult = InAppPurchaseResult.InProgress;
			}
			else if (result.ResponseCode == BillingResponseCode.UserCanceled)
			{
				purchaseResult = InAppPurchaseResult.Canceled;
			}
			else if (result.ResponseCode == BillingResponseCode.ItemAlreadyOwned)
			{
				purchaseResult = InAppPurchaseResult.AlreadyOwned;
			}
			else
			{
				purchaseResult = InAppPurchaseResult.Failed;
			}
			var purchaseTcs = _purchaseTcs;
			if (purchaseTcs != null)
			{
				purchaseTcs.SetResult(purchaseResult);
				_purchaseTcs = null;
			}
		}

		private async Task ProcessPurchasesAsync(IList<Purchase> purchases)
		{
			Trace.Write(0xDA9BFC87);
			foreach (Purchase purchase in purchases)
			{
				Trace.Write(0x5160FE16);
				int count;
				// A null purchase, or one with zero or several products, is skipped. Past this
				// check each purchase has exactly one product id.
				if ((count = purchase?.Products?.Count ?? 0) != 1)
				{
					Trace.Write(0xDCBDF9C8, $"Skipping unsupported purchase of multiple products ({count})");
					continue;
				}
				if (purchase!.PurchaseState == PurchaseState.Purchased)
				{
					if (!GoogleReceiptValidator.TryValidateReceipt(new Purchase("{}", string.Empty)) && GoogleReceiptValidator.TryValidateReceipt(purchase))
					{
						Trace.Write(0x5C9FDC16);
						// Consumables are consumed whenever a restore finds them still owned, and
						// durables are acknowledged once. Durables that are already acknowledged
						// go straight to the callback, so every restore reports them again.
						if (_consumableSkus!.Contains(purchase.Products![0]))
						{
							ConsumeParams consumeParams = ConsumeParams.NewBuilder().SetPurchaseToken(purchase.PurchaseToken).Build()!;
							// The connection may have dropped while earlier purchases were being
							// processed, so it is checked again before each store call.
							await EnsureConnectionAsync();
							_billingClient!.Consume(consumeParams, new ConsumeResponseListener(this, purchase));
						}
						else if (!purchase.IsAcknowledged)
						{
							AcknowledgePurchaseParams acknowledgeParams = AcknowledgePurchaseParams.NewBuilder().SetPurchaseToken(purchase.PurchaseToken).Build()!;
							await EnsureConnectionAsync();
							_billingClient!.AcknowledgePurchase(acknowledgeParams, new AcknowledgePurchaseResponseListener(this, purchase));
						}
						else
						{
							_purchaseCallback!.Invoke(new InAppPurchase(purchase));
						}
					}
					else
					{
						Trace.Write(0x81EDB095);
					}
				}
				else
				{
					Trace.Write(0xDDE400FD, $"{purchase.PurchaseState}");
				}
			}
		}

		private void OnConsumePurchaseResponse(BillingResult result, string purchaseToken, Purchase purchase)
		{
			if (result.ResponseCode == BillingResponseCode.Ok)
			{
				bool invokeCallback = false;
				lock (_syncObject)
				{
					// If the set is null, the null-conditional yields null, and !null == true is
					// false. The callback therefore needs both an existing set and an order id
					// that has not been seen.
					if (!_consumedOrderIds?.Contains(purchase.OrderId!) == true)
					{
						_consumedOrderIds!.Add(purchase.OrderId!);
						invokeCallback = true;
					}
				}
				if (invokeCallback)
				{
					_purchaseCallback!.Invoke(new InAppPurchase(purchase));
				}
			}
		}

		/// <summary>
		/// A failed acknowledgement is dropped. The purchase stays unacknowledged and is
		/// acknowledged again when a later restore finds it.
		/// </summary>
		private void OnAcknowledgePurchaseResponse(BillingResult result, Purchase purchase)
		{
			if (result.ResponseCode == BillingResponseCode.Ok)
			{
				_purchaseCallback!.Invoke(new InAppPurchase(purchase));
			}
		}

		/// <summary>
		/// Passes the billing client's connection and purchase-update callbacks to the manager. The
		/// same instance goes to the builder and to every StartConnection call.
		/// </summary>
		private sealed class InAppPurchaseListener : Java.Lang.Object, IBillingClientStateListener, IPurchasesUpdatedListener
		{
			readonly InAppPurchaseManager _purchaseManager;

			internal InAppPurchaseListener(InAppPurchaseManager purchaseManager)
			{
				_purchaseManager = purchaseManager;
			}

			public void OnBillingSetupFinished(BillingResult result)
			{
				_purchaseManager.OnConnectionResponse(result);
			}

			public void OnBillingServiceDisconnected()
			{
				_purchaseManager.OnDisconnected();
			}

			public void OnPurchasesUpdated(BillingResult result, IList<Purchase>? purchases)
			{
				_purchaseManager.OnPurchaseProductResponse(result, purchases);
			}
		}

		private sealed class ProductDetailsResponseListener : Java.Lang.Object, IProductDetailsResponseListener
		{
			readonly InAppPurchaseManager _purchaseManager;
			readonly TaskCompletionSource<IEnumerable<InAppPurchaseProduct>> _tcs;

			internal ProductDetailsResponseListener(InAppPurchaseManager purchaseManager, TaskCompletionSource<IEnumerable<InAppPurchaseProduct>> tcs)
			{
				_purchaseManager = purchaseManager;
				_tcs = tcs;
			}

			public void OnProductDetailsResponse(BillingResult result, IList<ProductDetails>? productDetailsList)
			{
				_purchaseManager.OnGetProductsResponse(result, productDetailsList!, _tcs);
			}
		}

		/// <summary>
		/// Carries the purchase into the consume callback, which receives only a result and a
		/// token.
		/// </summary>
		private sealed class ConsumeResponseListener : Java.Lang.Object, IConsumeResponseListener
		{
			readonly InAppPurchaseManager _purchaseManager;
			readonly Purchase _purchase;

			internal ConsumeResponseListener(InAppPurchaseManager purchaseManager, Purchase purchase)
			{
				_purchaseManager = purchaseManager;
				_purchase = purchase;
			}

			public void OnConsumeResponse(BillingResult result, string purchaseToken)
			{
				_purchaseManager.OnConsumePurchaseResponse(result, purchaseToken, _purchase);
			}
		}

		private sealed class AcknowledgePurchaseResponseListener : Java.Lang.Object, IAcknowledgePurchaseResponseListener
		{
			readonly InAppPurchaseManager _purchaseManager;
			readonly Purchase _purchase;

			internal AcknowledgePurchaseResponseListener(InAppPurchaseManager purchaseManager, Purchase purchase)
			{
				_purchaseManager = purchaseManager;
				_purchase = purchase;
			}

			public void OnAcknowledgePurchaseResponse(BillingResult result)
			{
				_purchaseManager.OnAcknowledgePurchaseResponse(result, _purchase);
			}
		}

#pragma warning restore CA1822
	}
}
