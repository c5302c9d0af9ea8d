using System.Collections;
using PearlsPeril.Tracking;

namespace PearlsPeril.Shop
{
    public interface ICurrencyShopContentView
    {
        void Show(string category, TrackingSource trackingSource);
        void Hide();
        /// <summary>
        /// Cleanup is separate from Hide, which only hides the view.
        /// </summary>
        void Cleanup(); // call this if the content view is being destroyed
        /// <summary>
        /// The UI root is passed in so the view can react to the transaction's outcome.
        /// </summary>
        IEnumerator ReceivedTransactionResult(TransactionResult result, CurrencyShopUIRoot currencyShopUiRoot);
    }
}
