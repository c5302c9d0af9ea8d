/*
 * Turns reward descriptions from configs and backend data into Reward objects and applies them to
 * the player's state. Each public Get method unpacks its own source and funnels into
 * GetRewardByTypeAndAmount, which maps a type string to a Resource factory call and throws on
 * unknown types. Dictionary sources go through GetRewards, and material names are resolved through
 * MaterialsConfig. Building a reward changes nothing; GiveRewardLocally is the separate step that
 * grants it, either to the rewardables inventory for iso items or to the resource manager
 * otherwise.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PearlsPeril.Backend;
using PearlsPeril.Config;
using PearlsPeril.DailyPuzzle;
using PearlsPeril.GameState;
using PearlsPeril.Island;
using PearlsPeril.Island.Inventory;
using Alsanor.MinMVC;

namespace PearlsPeril.Shared
{
	/**
	 * @brief Business logic for resources rewards
	 */
	public class RewardService
	{
		/// <summary>
		/// Type keys as they appear in reward data; only some of them are handled by
		/// GetRewardByTypeAndAmount, and the others are handled only by GetReservationReward.
		/// </summary>
		public const string CURRENCY = "currency";
		public const string COINS = "coins";
		public const string ENERGY = "energy";
		public const string CASH = "cash";
		public const string ISO_ITEM = "iso_item";
		public const string TICKET = "ticket";
		public const string TICKETS = "tickets";
		public const string BOOSTER_TOKEN = "booster_token";
		public const string UNLIMITED_ENERGY = "unlimited_energy";
		public const string UNLIMITED_ENERGY_5 = "unlimited_energy_5";
		public const string UNLIMITED_ENERGY_10 = "unlimited_energy_10";
		public const string UNLIMITED_ENERGY_15 = "unlimited_energy_15";
		public const string UNLIMITED_ENERGY_60 = "unlimited_energy_60";
		public const string MATERIAL = "material";

		[Inject] public IResourceManager resourceManager;
		[Inject] public IConfigService configService;
		[Inject] public SessionService sessionService;
		[Inject] public IRewardablesInventory rewardablesInventory;

		/// <summary>
		/// Read from configService on every access rather than cached.
		/// </summary>
		private MaterialsConfig MaterialsConfig
		{
			get { return configService.Get<MaterialsConfig>(); }
		}

		private DailyPuzzleRandomRewardsConfig DailyPuzzleRandomRewardsConfig
		{
			get
			{
				return configService.Get<DailyPuzzleRandomRewardsConfig>();
			}
		}




		public Reward<Resource> GetAchievementReward(int amount)
		{
			return GetCashReward(amount);
		}

		public List<Reward<Resource>> GetAdventureClubTlqMysteryGiftRewards(AdventureClubsTlqTask task)
		{
			return GetRewards(task.mystery_gift);
		}

		public Reward<Resource> GetAdventureClubTlqProgressionReward(AdventureClubsTlqProgressionReward progressionReward)
		{
			// Returns null for a null entry or an empty rewards dictionary; otherwise it takes the
			// first reward the dictionary enumerates.
			return (progressionReward != null) ? GetRewards(progressionReward.rewards).FirstOrDefault() : null;
		}

		public Reward<Resource> GetAdventureClubFinalReward(AdventureClubsTlqResponseData tlqResponseData)
		{
			return (tlqResponseData != null) ? GetRewards(tlqResponseData.available_reward).FirstOrDefault() : null;
		}

		public Reward<Resource> GetCollectionReward(string type, int amount)
		{
			return GetRewardByTypeAndAmount(type, amount);
		}


		public Reward<Resource> GetCollectionsMasteryReward(int isoItemId)
		{
			return GetIsoItemReward(isoItemId);
		}


		/// <summary>
		/// Special days use the nested specialReward type and amount instead of the regular ones.
		/// </summary>
		public Reward<Resource> GetDailyPuzzleReward(DailyPuzzleDayVO dailyPuzzleVO)
		{
			var value = 0;
			var type = String.Empty;
			if(dailyPuzzleVO.IsSpecial)
			{
				type = dailyPuzzleVO.reward.specialReward.type;
				value = dailyPuzzleVO.reward.specialReward.amount;
			}
			else
			{
				type = dailyPuzzleVO.reward.type;
				value = dailyPuzzleVO.reward.amount;
			}

			switch(type)
			{
				case "rare":
				{
					// Keeps only materials of that rarity the player has not maxed out, and leaves
					// out id 25, the same id ticket rewards map to.
					var materials = MaterialsConfig.GetMaterialByRarity(type).Where(m => !resourceManager.IsMaxedOutWithMaterial(m.id) && m.id != 25).ToList();
					var material = materials.RandomElement(false);
					// With nothing to pick, this overwrites specialReward on the caller's object
					// with the small_random "reward_0" entry and runs again, so the caller's
					// puzzle data is changed.
					if(material == null)
					{
						var rewardKeyValuePair = DailyPuzzleRandomRewardsConfig.small_random.First((r) => { return r.Key == "reward_0"; });
						dailyPuzzleVO.reward.specialReward = rewardKeyValuePair.Value;
						return GetDailyPuzzleReward(dailyPuzzleVO);
					}
					else
					{
						return GetMaterialReward(material.id, value);
					}
				}
			}
			// Every other type goes through the shared mapping, which throws on an unknown type.
			return GetRewardByTypeAndAmount(type, value);
		}

		public Reward<Resource>[] GetEventConfigMilestoneRewards(EventConfigMilestone eventConfigMilestone)
		{
			var rewards = GetRewards(eventConfigMilestone.rewards);
			return rewards.ToArray();
		}

		public Reward<Resource> GetJournalPuzzleReward()
		{
			return GetCashReward(2);
		}

		public Reward<Resource> GetMissionReward(MissionRewardConfigEntry entry)
		{
			return GetRewardByTypeAndAmount(entry.Name, entry.Amount);
		}

		public List<Reward<Resource>> GetMobileGiftingRewards(Dictionary<string, int> resources)
		{
			var rewards = new List<Reward<Resource>>();
			foreach (var resource in resources)
			{
				var type = resource.Key;
				var amount = resource.Value;
				// A key is first tried as a material name; only when no material has that name is
				// it treated as a type, which throws if unknown.
				var reward = GetMaterialRewardByName(type, amount) ?? GetRewardByTypeAndAmount(type, amount);
				rewards.Add(reward);
			}
			return rewards;
		}


		public Reward<Resource> GetMonumentReward(MonumentRewardConfigEntry config)
		{
			return GetRewardByTypeAndAmount(config.type, config.amount);
		}


		/// <summary>
		/// For currency and booster tokens the subtype is the real type, e.g. ("currency", "coins",
		/// 50) gives 50 coins.
		/// </summary>
		public Reward<Resource> GetReservationReward(string type, string subtype, int amount)
		{
			switch (type)
			{
				case CURRENCY:
				case BOOSTER_TOKEN:
					return GetRewardByTypeAndAmount(subtype, amount);
				case ISO_ITEM:
					// int.Parse throws if the subtype is not numeric; the amount is ignored and
					// the default of 1 applies.
					var id = int.Parse(subtype);
					return GetIsoItemReward(id);
				case MATERIAL:
					// Unlike the other branches, this returns null when no material has that name.
					return GetMaterialRewardByName(subtype, amount);
				default:
					return GetRewardByTypeAndAmount(type, amount);
			}
		}
		public List<Reward<Resource>> GetTournamentRewards(Dictionary<string, int> rewards)
		{
			return GetRewards(rewards);
		}

		public Reward<Resource> GetVisitFriendReward(VisitRewardEntry config)
		{
			return GetRewardByTypeAndAmount(config.type, config.amount);
		}

		/// <summary>
		/// Only iso items avoid the resource manager: their id goes to the rewardables inventory as
		/// a string, the session is flagged to open the Rewardables tab, and the amount is not
		/// used.
		/// </summary>
		public void GiveRewardLocally(Reward<Resource> reward)
		{
			var item = reward.Item;
			switch(item.Type)
			{
				case ResourceType.IsoItem:
					var isoItemID = item.Id.ToString();
					sessionService.openInventoryWithCategory = InventoryTabType.Rewardables;
					rewardablesInventory.Add(isoItemID, false);
					break;
				default:
					resourceManager.AddResources(item);
					break;
			}
		}


		/// <summary>
		/// A null dictionary yields an empty list; each key is a type and each value its amount, so
		/// an unknown key throws and aborts the whole list.
		/// </summary>
		private List<Reward<Resource>> GetRewards(Dictionary<string, int> rawRewards)
		{
			var rewards = new List<Reward<Resource>>();
			if (rawRewards != null)
			{
				foreach (var reward in rawRewards)
				{
					var rewardByTypeAndAmount = GetRewardByTypeAndAmount(reward.Key, reward.Value);
					if (rewardByTypeAndAmount != null)
					{
						rewards.Add(rewardByTypeAndAmount);
					}
				}
			}
			return rewards;
		}


		/// <summary>
		/// A null type falls through to the throw just like an unrecognised one.
		/// </summary>
		private Reward<Resource> GetRewardByTypeAndAmount(string type, int amount)
		{
			if (type != null)
			{
				switch (type)
				{
					case COINS:
						return GetCoinsReward(amount);
					case ENERGY:
						return GetEnergyReward(amount);
					case CASH:
						return GetCashReward(amount);
					case ISO_ITEM:
						// Here the amount is read as the iso item id and 1 is passed as the
						// amount, e.g. ("iso_item", 42) gives IsoItem(42, 1).
						const int ISO_ITEM_ALREADY_OWNED_COINS = 1;
						return GetIsoItemReward(amount, ISO_ITEM_ALREADY_OWNED_COINS);
					case TICKET:
					case TICKETS:
						// "ticket" and "tickets" both become material 25 with the given amount.
						const int MaterialMedalID = 25;
						return GetMaterialReward(MaterialMedalID, amount);
					case UNLIMITED_ENERGY:
					// Unlimited energy variants map to booster token ids: plain and 60 give 1, 5
					// gives 2, 10 gives 3, 15 gives 4, each with the given amount.
					case UNLIMITED_ENERGY_60:
						return GetBoosterTokenReward(1, amount);
					case UNLIMITED_ENERGY_5:
						return GetBoosterTokenReward(2, amount);
					case UNLIMITED_ENERGY_10:
						return GetBoosterTokenReward(3, amount);
					case UNLIMITED_ENERGY_15:
						return GetBoosterTokenReward(4, amount);
				}
			}
			throw new Exception("No reward for for type: " + type);
		}
		
		
		private Reward<Resource> GetCashReward(int amount)
		{
			var cashResource = Resource.Cash(amount);
			return new Reward<Resource>(cashResource);
		}
		
		private Reward<Resource> GetEnergyReward(int amount)
		{
			var energyResource = Resource.Energy(amount);
			return new Reward<Resource>(energyResource);
		}
		
		private Reward<Resource> GetBoosterTokenReward(int boosterTokenId, int amount)
		{
			var boosterTokenResource = Resource.BoosterToken(boosterTokenId, amount);
			return new Reward<Resource>(boosterTokenResource);
		}

		private Reward<Resource> GetCoinsReward(int amount)
		{
			var coinsResource = Resource.Coins(amount);
			return new Reward<Resource>(coinsResource);
		}
		
		private Reward<Resource> GetMaterialReward(int materialId, int amount)
		{
			var materialResource = Resource.Material(materialId, amount);
			return new Reward<Resource>(materialResource);
		}
		
		/// <summary>
		/// Returns null when MaterialsConfig has no material of that name, so callers can fall back
		/// or pass null on.
		/// </summary>
		private Reward<Resource> GetMaterialRewardByName(string name, int amount)
		{
			var materialById = MaterialsConfig.FindByName(name);
			return (materialById != null) ? GetMaterialReward(materialById.id, amount) : null;
		}

		/// <summary>
		/// Amount defaults to 1 for callers that give only the id.
		/// </summary>
		private Reward<Resource> GetIsoItemReward(int isoItemId, int amount = 1)
		{
			var isoItemResource = Resource.IsoItem(isoItemId, amount);
			return new Reward<Resource>(isoItemResource);
		}

	}
}
