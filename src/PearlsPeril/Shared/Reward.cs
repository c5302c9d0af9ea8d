/*
 * Wraps one resource as a reward; the item is fixed once constructed.
 */
using PearlsPeril.GameState;

namespace PearlsPeril.Shared
{
	public class Reward<T> where T : Resource
	{
		public T Item { get; private set; }

		public Reward(T item)
		{
			this.Item = item;
		}
	}
}
