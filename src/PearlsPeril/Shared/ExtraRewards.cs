using System;
using System.Collections.Generic;
using System.Linq;
using PearlsPeril.BoosterTokens;
using PearlsPeril.Collections;
using PearlsPeril.Config;
using PearlsPeril.GameState;
using UnityEngine;
using Alsanor.MinMVC;

namespace PearlsPeril.Shared
{
	/// <summary>
	/// Picks the hidden-object extra rewards (a slot combination, then a weighted reward name per
	/// slot) and turns reward names into resources.
	/// </summary>
	public class ExtraRewards
	{
		private const string COLLECTION_ITEM = "collectionItem";

		[Inject] public IConfigService configService;
		[Inject] public IBoosterTokenService boosterTokenService;
		[Inject] public RewardService rewardService;
		[Inject] public CollectionsModel collectionsModel;

		private ExtraRewardsConfig config;

		public void Init()
		{
			config = configService.Get<ExtraRewardsConfig>();
			if (!boosterTokenService.IsFeatureActive)
			{
				config.PatchExtraRewardsConfigToExcludeBoosters();
			}
		}

		public List<string> PickRewardsWithModifiersForChapter(string chapterId)
		{
			var modifiers = configService.Get<MasteryModifierConfig>().RewardMultipliers(chapterId);
			var slots = config.slots[PPAdapters.Random.Next(config.slots.Count)];
			var rewards = new List<string>();
			foreach (var slot in slots)
			{
				for (int i = 0; i < slot.Value; i++)
				{
					rewards.Add(WeightedRandom(config.probabilities[slot.Key], modifiers));
				}
			}
			return rewards;
		}

		/// <summary>
		/// providers multiplies the weight of the reward names it holds; with silent, an empty table
		/// gives null instead of throwing.
		/// </summary>
		public static string WeightedRandom(Dictionary<string, int> probs, Dictionary<string, float> providers)
		{
			return Pick(probs, providers, false);
		}

		public string WeightedRandom(Dictionary<string, int> probs, Dictionary<string, float> providers, bool silent)
		{
			return Pick(probs, providers, silent);
		}

		private static string Pick(Dictionary<string, int> probs, Dictionary<string, float> providers, bool silent)
		{
			Func<KeyValuePair<string, int>, float> weight = p => providers != null && providers.ContainsKey(p.Key) ? p.Value * providers[p.Key] : p.Value;
			float roll = PPAdapters.Random.Next(probs.Sum(weight));
			foreach (var prob in probs)
			{
				roll -= weight(prob);
				if (roll < 0)
				{
					return prob.Key;
				}
			}
			if (silent)
			{
				return null;
			}
			throw new InvalidOperationException("No reward has a weight");
		}

		/// <summary>
		/// A reward that could not be picked (null) becomes fallbackCoins coins.
		/// </summary>
		public List<Resource> ResolveRewards(List<string> rewards, int fallbackCoins)
		{
			return rewards.Select(r => r == null ? Resource.Coins(fallbackCoins) : Resolve(r, 1)).ToList();
		}

		public List<Resource> ResolveRewards(List<string> rewards, string chapterId, int startBadgesForScene, int multiplier)
		{
			return rewards.Select(r => Resolve(r, multiplier)).ToList();
		}

		/// <summary>
		/// The scene's coins scale with the score reached against the perfect score (at most the
		/// full amount) and with the chapter's reward multiplier.
		/// </summary>
		public int CalculateCoinReward(int score, int perfectScore, int coins, int startBadgesForScene, string chapterId)
		{
			var entry = configService.Get<MasteryModifierConfig>().FirstMatchingEntryForChapter(chapterId);
			float multiplier = entry != null ? entry.reward_multiplier : 1f;
			return (int)(coins * Mathf.Min(1f, (float)score / perfectScore) * multiplier);
		}

		private Resource Resolve(string reward, int amount)
		{
			if (reward == COLLECTION_ITEM)
			{
				var item = collectionsModel.GetNeededNormalItems().RandomElement(false);
				return Resource.CollectionItem(int.Parse(item.id.Substring(item.id.LastIndexOf('_') + 1)), amount);
			}
			return rewardService.GetMobileGiftingRewards(new Dictionary<string, int> { { reward, amount } })[0].Item;
		}
	}
}
