/*
 * Holds the collections config and the player's inventory, both set by Init, which the other
 * members rely on. From them it derives mastery, unlocked sets, progress, claimability, drop
 * probability and delivery timing. Mastery is the sum of each collection's completions capped at
 * MAX_COMPLETIONS, and a set unlocks once mastery reaches its min_mastery. The newItems list, kept
 * only in this object, marks items to highlight and is separate from inventory counts. The pending
 * delivery and requested items are stored in the inventory.
 */
using PearlsPeril.GameState;
using System.Collections.Generic;
using System.Linq;
using PearlsPeril.Shared;
using UnityEngine;
using System;
using static PearlsPeril.Shared.PPAdapters;

namespace PearlsPeril.Collections
{
	public class CollectionsModel
	{
		private CollectionsConfig config;
		private CollectionInventory inventory;
		private List<string> newItems = new List<string>();
		/// <summary>
		/// Starts at 1 so the first unlocked set is not reported as new; IsNewSetUnlocked raises it
		/// as more sets unlock.
		/// </summary>
		private int numberOfSetsUnlocked = 1;
		
		public const int REQUEST_ITEM_LIMIT = 1;
		public const int ASK_ITEM_LIMIT = 3;
		/// <summary>
		/// Caps the completions counted per collection for both mastery and set progression.
		/// </summary>
		public const int MAX_COMPLETIONS = 3;
		
		public void Init(CollectionsConfig conf, CollectionInventory inventory)
		{
			this.config = conf;
			this.inventory = inventory;
		}

		public string CurrentSetId { get; set; }

		public CollectionSet CurrentSet
		{
			get { return GetCollectionSet(CurrentSetId); }
		}

		public List<CollectionSet> UnlockedSets
		{
			get
			{
				// Recomputed on every access, in config order, with mastery summed again for each
				// set.
				return config.sets
					.Where((set) => GetCurrentMastery() >= set.min_mastery)
					.ToList();
			}
		}

		public bool SetIsUnlocked(CollectionSet set)
		{
			return UnlockedSets.Contains(set);
		}

		public bool IsNewSetUnlocked()
		{
			// Returns true once per increase. With the counter at 1 and two sets unlocked, it
			// stores 2 and returns true, then returns false until a third set unlocks.
			if (UnlockedSets.Count > numberOfSetsUnlocked)
			{
				numberOfSetsUnlocked = UnlockedSets.Count;
				return true;
			}
			return false;
		}
		
		public void SetCurrentSetId(int currentTabIndex)
		{
			CurrentSetId = GetCollectionSetAt(currentTabIndex).id;
		}
		
		public CollectionSet GetCollectionSetAt(int index)
		{
			// An index outside the list, including a negative one, yields null.
			for (int i = 0; i < config.sets.Count; i++)
			{
				if (i == index)
				{
					return config.sets[i];
				}
			}
			return null;
		}
		
		CollectionSet GetCollectionSet(string id)
		{
			return config.sets.FirstOrDefault((collectionSet) => collectionSet.id == id);
		}

		public float GetSetProgression(CollectionSet collectionSet)
		{
			// Counts only completions of collections in this set, each capped at 3. For a set of 4
			// collections with completions 5 and 1, the result is (3+1)/12, about 0.33.
			float completions = inventory.completions
				.Where((completion) => SetContainsCollection(collectionSet.id, completion.Key))
				.Select((completion) => Math.Min(MAX_COMPLETIONS, completion.Value))
				.Sum();
			float progression = completions / (collectionSet.collections.Count * MAX_COMPLETIONS);
			return progression;
		}

		public int GetSetCount()
		{
			var sets = config.sets;
			return sets.Count;
		}
		
		public Collection GetCollection(string collectionId)
		{
			return GetCollection(CurrentSetId, collectionId);
		}
		
		public Collection GetCollection(string setId, string collectionId)
		{
			// The search is limited to the given set; an unknown collection id gives null.
			var collections = GetCollectionSet(setId).collections;
			return collections.FirstOrDefault((collection) => collection.id == collectionId);
		}

		public bool SetContainsCollection(string setId, string collectionId)
		{
			return GetCollection(setId, collectionId) != null;
		}

		
		// Returns yes or no if the collection has all the required items to be completed
		public bool IsCollectionClaimable(Collection collection)
		{
			// A collection is claimable when every item's quantity is held; an empty item list is
			// therefore claimable.
			List<CollectionItem> items = collection.collection_items;
			for (int i = 0; i < items.Count; i++)
			{
				CollectionItem item = items[i];
				int itemAmount = GetItemAmount(item.id);
				if (item.quantity > itemAmount)
				{
					return false;
				}
			}
			return true;
		}

		public bool HasCollectionsNewItem(Collection collection)
		{
			var items = collection.collection_items;
			foreach (var item in items)
			{
				if (newItems.Contains(item.id))
				{
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// Runs handler over every collection of UnlockedSets; setIndex is a position in
		/// UnlockedSets, not in config.sets.
		/// </summary>
		private List<CollectionPosition> GetCollectionPositions(Func<Collection, bool> handler)
		{
			List<CollectionPosition> collectionPositions = new List<CollectionPosition>();
			List<CollectionSet> sets = UnlockedSets;
			int setSize = sets.Count;
			for (int i = 0; i < setSize; i++)
			{
				CollectionSet set = sets[i];
				List<Collection> collections = set.collections;
				int collectionSize = collections.Count;
				for (int j = 0; j < collectionSize; j++)
				{
					Collection collection = collections[j];
					if (handler(collection))
					{
						CollectionPosition position = new CollectionPosition {setIndex = i, collectionIndex = j};
						collectionPositions.Add(position);
					}
				}
			}

			return collectionPositions;
		}
		
		public List<CollectionPosition> GetNewItemPositions()
		{
			return GetCollectionPositions(HasCollectionsNewItem);
		}
		
		public List<CollectionPosition> GetClaimableCollectionPositions()
		{
			return GetCollectionPositions(IsCollectionClaimable);
		}
		
		public bool HasClaimableCollection()
		{
			var collectionWithTab = GetClaimableCollectionPositions();
			return collectionWithTab.Count > 0;
		}
		
		public float GetCollectionProgression(string id) 
		{
			// Held counts are not capped, so progress can pass 1.0. For example, quantities 2 and
			// 3 with 2 and 1 held give 3/5 = 0.6.
			float max = 0f;
			int current = 0;

			Dictionary<string, int> items = inventory.items;
			Collection collection = GetCollection(id);
			List<CollectionItem> collectionItems = collection.collection_items;

			foreach (CollectionItem collectionItem in collectionItems)
			{
				max += collectionItem.quantity;
				items.TryGetValue(collectionItem.id, out int itemValue);
				current += itemValue;
			}
			float collectionProgression = (float) current / (float) max;

			return collectionProgression;
		}
		
		public void AddCompletedCollection(string collectionId)
		{
			var completions = inventory.completions;
			if(completions.ContainsKey(collectionId))
			{
				completions[collectionId] += 1;
				return;
			}
			completions[collectionId] = 1;
		}
		
		public int GetCompletions(string id)
		{
			inventory.completions.TryGetValue(id, out int completions);
			return completions;
		}
		
		public void ResetCollectionItems(Collection collection)
		{
			foreach (CollectionItem collectionItem in collection.collection_items)
			{
				// Items are set to zero rather than reduced by the quantity, so any surplus is
				// cleared too.
				inventory.items[collectionItem.id] = 0;
			}
		}

		public float GetProbability()
		{
			var sets = UnlockedSets;
			var numberOfSets = sets.Count;
			if (numberOfSets == 0)
			{
				return 0f;
			}

			// Multiplies by the collection count of set 0 for every unlocked set. "Completed" here
			// means not currently claimable: with 2 sets of 5 and 3 claimable, 7 count, and a
			// base_chance of 0.5 gives 0.35.
			var numberOfCollections = numberOfSets * GetCollectionSetAt(0).collections.Count;
			var numberOfCompletedCollections = numberOfCollections - GetClaimableCollectionPositions().Count;
			if (numberOfCompletedCollections == 0)
			{
				return 0f;
			}
			var probability = config.base_chance * ((float)numberOfCompletedCollections / (float)numberOfCollections);
			return probability;
		}
		
		public List<CollectionItem> GetNeededNormalItems()
		{
			var sets = UnlockedSets;
			var neededItems = new List<CollectionItem>();

			foreach (CollectionSet set in sets)
			{
				foreach (var collection in set.collections)
				{
					foreach (var collectionItem in collection.collection_items)
					{
						// Special items and the item on pending delivery are skipped; an item
						// needed by several collections can appear more than once.
						if (collectionItem.isSpecial || IsPendingItem(collectionItem.id))
						{
							continue;
						}

						var numberOfItems = GetItemAmount(collectionItem.id);
						if (collectionItem.quantity > numberOfItems)
						{
							neededItems.Add(collectionItem);
						}
					}
				}
			}

			return neededItems;
		}

		public void SetPendingDelivery(string id)
		{
			// Only one delivery exists at a time; an existing one is kept unchanged.
			if (HasPendingDelivery)
			{
				return;
			}
			
			var untcNow = PPAdapters.Time.UtcNow.ToUnixTimeStamp();
			// delivery_timer is converted from milliseconds to seconds, so 7200000 adds 7200.
			var deliveryTime = untcNow + ItemDeliveryTimeInSeconds();
			var pendingDelivery = new CollectionPendingDelivery
			{
				item_id = id,
				delivery_at = deliveryTime
			};
			inventory.pending_delivery = pendingDelivery;
		}

		public CollectionPendingDelivery GetPendingDelivery()
		{
			return inventory.pending_delivery;
		}
		
		public int GetPendingDeliveryTimeLeft()
		{
			if (!HasPendingDelivery)
			{
				return 0;
			}
			
			int deliveryTime = inventory.pending_delivery.delivery_at;
			int utcNow = PPAdapters.Time.UtcNow.ToUnixTimeStamp();
			int timeLeftToDelivery = deliveryTime - utcNow;
			
			// Negative once the delivery time has passed.
			return timeLeftToDelivery;
		}

		public int ItemDeliveryTimeInHours()
		{
			// Integer division truncates, so 5400000 ms (1.5 hours) gives 1.
			return config.delivery_timer / (60 * 60 * 1000);
		}				

		public int ItemDeliveryTimeInSeconds()
		{
			return (int)(config.delivery_timer*0.001);
		}				

		public bool HasPendingDelivery
		{
			get { return inventory.pending_delivery != null; }
		}

		public bool IsPendingItem(string id)
		{
			return HasPendingDelivery && inventory.pending_delivery.item_id == id;
		}
		
		public void AddNewItems(string itemId, int amount, bool addToInventory = false) 
		{
			for (int i = 0; i < amount; i++)
			{
				AddNewItem(itemId, addToInventory);
			}
		}

		public void AddNewItem(string itemId, bool addToInventory = false)
		{
			// newItems may hold duplicates; AddNewItems adds amount copies.
			newItems.Add(itemId);
			if (addToInventory)
			{
				AddItemToInventory(itemId);
			}
		}

		void AddItemToInventory(string itemId)
		{
			// A zero entry is created first because ++ on a missing dictionary key would throw.
			if (!HasItem(itemId))
			{
				inventory.items[itemId] = 0;
			}
			inventory.items[itemId]++;
		}

		public bool IsNewItem(string id)
		{
			return newItems.Contains(id);
		}

		public void ClearNewItems()
		{
			newItems.Clear();
		}

		public bool HasNewItem()
		{
			return newItems.Count > 0;
		}

		public void StoreRequestedItem(string id)
		{
			var time = PPAdapters.Time.UtcNow.ToUnixTimeStamp();
			// A repeated id only overwrites its time, so the count checked by CanAskForMoreItems
			// counts distinct ids.
			inventory.requested_collection_items[id] = time;
		}
		
		public void ResetPendingDelivery()
		{
			inventory.pending_delivery = null;
		}

		public bool IsItemAskedFor(string id)
		{
			 return inventory.requested_collection_items.ContainsKey(id);
		}
		
		public bool HasItem(string id)
		{
			return inventory.items.ContainsKey(id);
		}

		public bool HasAnyItem()
		{
			return inventory.items.Count > 0;
		}

		public bool CanAskForMoreItems
		{
			get { return inventory.requested_collection_items.Count < ASK_ITEM_LIMIT; }
		}

		public int NumberOfItemsLeftToAskFor
		{
			get
			{
				return ASK_ITEM_LIMIT - inventory.requested_collection_items.Count;
			}
		}

		public int CapItemAmount(CollectionItem item)
		{
			inventory.items.TryGetValue(item.id, out int numberOfItem);
			// Held count clipped to the required quantity.
			numberOfItem = Mathf.Min(numberOfItem, item.quantity);
			return numberOfItem;
		}
		
		public int GetItemAmount(string id)
		{
			inventory.items.TryGetValue(id, out var numberOfItem);
			return numberOfItem;
		}
		
		public int GetMaxMastery()
		{
			var rewards = config.rewards;
			// The last config reward's mastery is used as the maximum; Last throws on an empty
			// list.
			return rewards.Last().mastery;
		}

		public int GetCurrentMastery()
		{
			var completions = inventory.completions;
			int mastery = 0;

			foreach (var item in completions)
			{
				// Completions of 5 and 2 give 3 + 2 = 5.
				mastery += Math.Min(MAX_COMPLETIONS, item.Value);
			}
			return mastery;
		}
		
		bool HasMasteryRewardBeenClaimed(int isoItemId)
		{
			// Matches on value alone under any key; AddClaimedMasteryReward writes entries keyed
			// "iso_item".
			foreach (var reward in inventory.rewards_claimed)
			{
				foreach (KeyValuePair<string, int> pair in reward)
				{
					if (pair.Value == isoItemId)
					{
						return true;
					}
				}
			}
			return false;
		}
		
		public CollectionsItemReward GetNextMasteryReward(bool mustBeClaimable = false)
		{
			var rewards = config.rewards;
			foreach (var reward in rewards)
			{
				var isRewardClaimable = GetCurrentMastery() >= reward.mastery;
				// With mustBeClaimable, rewards above the current mastery are skipped; the first
				// passing unclaimed reward in config order is returned, or null if none passes.
				if (!mustBeClaimable || isRewardClaimable)
				{
					if (!HasMasteryRewardBeenClaimed(reward.iso_item))
					{
						return reward;
					}
				}
			}
			return null;
		}

		public void AddClaimedMasteryReward(int id)
		{
			var reward = new Dictionary<string, int>();
			reward["iso_item"] = id;
			inventory.rewards_claimed.Add(reward);
		}
	}
}
