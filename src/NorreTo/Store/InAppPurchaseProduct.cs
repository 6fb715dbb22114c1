/*
 * Wraps store product details for display and keeps the product id and a price string. A second
 * constructor builds an entry from a plain id and price, without store details.
 */
using System;

using Android.BillingClient.Api;

namespace NorreTo.Store
{
	internal sealed class InAppPurchaseProduct
	{
		internal InAppPurchaseProduct(ProductDetails productDetails)
		{
			ArgumentNullException.ThrowIfNull(productDetails);

			this.ProductDetails = productDetails;
			this.ProductId = productDetails.ProductId;
			this.Price = GetLocalizedPrice(productDetails);
		}

		internal ProductDetails ProductDetails { get; }

		private static string GetLocalizedPrice(ProductDetails productDetails)
		{
			string localizedPrice;
			ProductDetails.OneTimePurchaseOfferDetails offerDetails = productDetails.GetOneTimePurchaseOfferDetails()!;

			// When the store's formatted price has no listed symbol, the price becomes code plus
			// amount. For example, PriceCurrencyCode CHF with 1990000 micros gives CHF 1.99, with
			// the decimal separator taken from the current culture.
			if (offerDetails.FormattedPrice.IndexOfAny(InAppPurchaseManager.SupportedCurrencySymbols) >= 0)
			{
				localizedPrice = offerDetails.FormattedPrice;
			}
			else
			{
				localizedPrice = $"{offerDetails.PriceCurrencyCode} {offerDetails.PriceAmountMicros / 1000000m:N2}";
			}

			return localizedPrice;
		}

		internal InAppPurchaseProduct(string productId, string price)
		{
			this.ProductId = productId;
			this.Price = price;
		}

		public string ProductId { get; }

		public string Price { get; }
	}
}
