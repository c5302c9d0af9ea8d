using System;
using System.Collections.Generic;

namespace Shared.Scripts.DataStructures {
	/// <summary>
	/// Collects subscriptions; Dispose releases all of them and empties the list, so it can be
	/// filled again on the next enable.
	/// </summary>
	public class DisposableList : IDisposable {

		private readonly List<IDisposable> items = new List<IDisposable>();

		public void Add(IDisposable item) {
			items.Add(item);
		}

		public void AddRange(IEnumerable<IDisposable> range) {
			items.AddRange(range);
		}

		public void Dispose() {
			foreach (var item in items) {
				item.Dispose();
			}
			items.Clear();
		}
	}
}
