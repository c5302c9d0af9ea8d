/*
 * Locates a collection by its index in UnlockedSets and its index within that set.
 */
namespace PearlsPeril.Collections
{
	public class CollectionPosition
	{
		public int setIndex;
		public int collectionIndex;
	}
}
