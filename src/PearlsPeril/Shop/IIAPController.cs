/*
 * Declares the in-app purchase controller: Init with configured products, purchase by id with a
 * tracking source, and signals for products loaded and for each transaction. HandlePurchase takes
 * a state and a reason, and reservations that are optional and null by default.
 */
using PearlsPeril.Config;
using PearlsPeril.Tracking;
using System.Collections.Generic;
using PearlsPeril.Backend;
using Alsanor.Signals;

namespace PearlsPeril.Shop
{
    public interface IIAPController
    {
        void Init(ConfiguredProducts products);
        void PurchaseProduct(string productId, TrackingSource paymentDetailsTrackingSource);
        PPSignal OnProductsLoaded { get; }
        PPSignal<TransactionResult> OnTransaction { get; }
        void HandlePurchase(string productId, TransactionResult.State state, string reason, IList<ResourceEntry> reservations = null);
        bool CanMakePayments { get; }
    }
}
