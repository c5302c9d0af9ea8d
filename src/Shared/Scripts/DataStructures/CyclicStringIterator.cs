using PearlsPeril.Shared;

namespace Shared.Scripts.DataStructures {
	/// <summary>
	/// Hands out its strings in order without end, starting over after the last one.
	/// </summary>
	public class CyclicStringIterator {

		private readonly string[] values;
		private int index;

		public CyclicStringIterator(string[] values) {
			this.values = values;
		}

		public bool HasNext() {
			return values.Length > 0;
		}

		public string Next() {
			string value = values[index];
			index = (index + 1) % values.Length;
			return value;
		}

		/// <summary>
		/// Starts the cycle at a random string.
		/// </summary>
		public void ResetWithRand(IRandom random) {
			index = values.Length > 0 ? random.Next(values.Length) : 0;
		}
	}
}
