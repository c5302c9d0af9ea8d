/*
 * Plain data for the collections configuration. Sets, gated by min_mastery, hold collections; each
 * collection lists required items with quantities plus rewards. Mastery rewards pair a mastery
 * level with an iso item id. delivery_timer is in milliseconds, since CollectionsModel divides it
 * by 1000.
 */
using System.Collections.Generic;

namespace PearlsPeril.Collections {

	public class CollectionsConfig
	{
		public float base_chance;
		public int delivery_timer;
		public List<CollectionsItemReward> rewards;
		public List<CollectionSet> sets;
	}

	public class CollectionsItemReward {	
		public int mastery;
		public int iso_item;
	}

	public class CollectionSet
	{
		public string id;
		public string theme;
		public int min_mastery;
		public List<Collection> collections;
	}

	public class Collection
	{
		public string id;
		public int mastery;
		public List<CollectionItem> collection_items;
		public Dictionary<string, int> rewards;
	}

	public class CollectionItem 
	{
		public string id;
		public string type;
		public int quantity;
		
		public bool isSpecial {
			get {
				// Only the exact type "special" counts; GetNeededNormalItems skips these items.
				return type == "special";
			}
		}
	}
}
