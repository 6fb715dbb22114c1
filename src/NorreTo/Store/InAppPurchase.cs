/*
 * Wraps a billing purchase that lists exactly one product, exposing that product's id with a
 * quantity fixed at one.
 */
using System;
using BillingClient = Android.BillingClient;

namespace NorreTo.Store
{
    internal sealed class InAppPurchase
    {
        internal readonly BillingClient.Api.Purchase Purchase;
        public readonly string ProductId;
        public readonly int Quantity;

        internal InAppPurchase(BillingClient.Api.Purchase purchase)
        {
            if (purchase == null) throw new ArgumentNullException(nameof(purchase));
            // A null product list counts as zero. Zero products are rejected with the same
            // exception as several products.
            if ((purchase.Products?.Count ?? 0) != 1)
                throw new NotSupportedException("Purchases with multiple products not supported.");

            this.Purchase = purchase;
            this.ProductId = purchase.Products[0];
            this.Quantity = 1;
        }
    }
}
