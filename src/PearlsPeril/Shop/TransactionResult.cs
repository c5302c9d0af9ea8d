/*
 * The immutable outcome of one purchase attempt, passed to OnTransaction listeners and kept in the
 * model's resolved list.
 */
using System.Collections.Generic;
using PearlsPeril.Backend;
using PearlsPeril.Shared;

namespace PearlsPeril.Shop
{
	public class TransactionResult
	{
		public enum State
		{
			// Succeeded
			Success                 = 0,

			// Cancelled by user
			Cancelled               = 1,

			// Failed
			Failed                  = 2,

			// Pending external reaction
			Deferred                = 3,

			/// <summary>
			/// The store completed the purchase but the backend did not confirm the receipt.
			/// </summary>
			FailedVerification      = 4,

			/// <summary>
			/// The backend reports a receipt it has already processed. It is tracked like a
			/// success, but HandlePurchase.Execute grants no items for it.
			/// </summary>
			OldReceipt              = 5,

			// Initial state when attemping purchase
			Initiated               = 6
		}

		public readonly string productId;
		public readonly State state;
		public readonly string message;
		public readonly IList<ResourceEntry> reservations;

		public TransactionResult(string productId, State state, string message, IList<ResourceEntry> reservations = null)
		{
			this.productId = productId;
			this.state = state;
			this.message = message;
			this.reservations = reservations;
		}
	}
}
