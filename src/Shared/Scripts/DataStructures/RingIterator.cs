/*
 * Cycles endlessly through an array, returning items in order and wrapping back to index zero
 * after the last one; ResetWithRand moves the start point.
 */
using PearlsPeril.Shared;

namespace Shared.Scripts.DataStructures {
	public class RingIterator<T> {

		private T[] items;
		private int cursor;

		public RingIterator(T[] items) {
			SetItems(items);
		}

		private void SetItems(T[] items) {
			this.items = items;
		}

		public void ResetWithRand(IRandom rand) {
			cursor = rand.Next(items.Length);
		}

		public T Next() {
			if (HasNext()) {
				var result = items[cursor++];
				// With 3 items, the cursor goes 0, 1, 2 and then wraps to 0 after item 2 is
				// returned.
				if (cursor > items.Length - 1) {
					cursor = 0;
				}
				return result;
			}
			else {
				throw new System.Exception("Please call HasNext first to validate that there is an item available");
			}
		}

		/// <summary>
		/// True whenever the array is non-empty, so it never turns false while cycling.
		/// </summary>
		public bool HasNext() {
			return items != null && items.Length > 0;
		}
	}
}
