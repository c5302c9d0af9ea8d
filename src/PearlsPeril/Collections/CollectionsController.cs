/*
 * Coordinates the collections feature. It gates the feature on a feature flag, chapter progress
 * and the intro having been seen, and opens the UI. Claims are applied by calling the backend,
 * granting the reward locally, updating CollectionsModel and tracking the event. It also loads
 * asset bundles for unlocked sets and may roll a collection item into a caller's list of extra
 * rewards.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using PearlsPeril.GameState;
using PearlsPeril.GameStateServices;
using PearlsPeril.Island;
using PearlsPeril.Shared;
using PearlsPeril.Tracking;
using Alsanor.Core.Utilities;
using Alsanor.MinMVC;
using Alsanor.Signals;
using Alsanor.UnityFramework;
using UnityEngine;
using PearlsPeril.Backend;
using Sprite = UnityEngine.Sprite;

namespace PearlsPeril.Collections
{
	public class CollectionsController
	{
		[Inject]
		public CollectionsModel collectionsModel;
		
		[Inject]
		public ICollectionsBackendService backendService;
		
		[Inject]
		public CollectionsService collectionsService;
		
		[Inject]
		public IIsoLoaderService isoLoaderService;
		
		[Inject]
		public IFeaturesService featuresService;
		
		[Inject]
		public ISceneService sceneService;
		
		[Inject]
		public ISceneManager sceneManager;
		
		[Inject]
		public IPlayerPrefsService playerPrefs;
		
		[Inject]
		public TrackingService trackingService;
		
		[Inject]
		public IGameStateService gameState;
		
		[Inject]
		public RewardService rewardService;
		
		[Inject]
		public IRandom random;
		
		public const int MIN_CHAPTER = 3;
		
		public readonly PPSignal refreshSignal = new PPSignal();
		
		public bool IsFeatureAvailable
		{
			get { return featuresService.IsFeatureEnabled(FeatureType.COLLECTIONS); }
		}

		public bool IsFeatureUnlocked
		{
			// Unlocks at three or more chapters, or after a progression reset even below that.
			get { return sceneService.GameDataChaptersCount >= MIN_CHAPTER || gameState.GameData.HasResetProgression; }
		}

		public bool IsFeatureActive
		{
			get { return IsFeatureAvailable && IsFeatureUnlocked && HasSeenTutorial; }
		}
		
		public bool HasSeenTutorial
		{
			get { return playerPrefs.Data.collectionsInfo.hasSeenCollectionsIntro; }
		}

		public bool HasPlayedCollections
		{
			get { return collectionsModel.HasAnyItem(); }
		}
		
		public void OpenCollectionsUI()
		{
			sceneManager.LoadScene<LoaderSceneUIRoot>(false, null, true);
			sceneManager.LoadScene<CollectionsUIRoot>(true, null, true);
		}
	
		public virtual IEnumerator LoadUnlockedBundles()
		{
			yield return collectionsService.LoadUnlockedBundles(collectionsModel.UnlockedSets);
		}
		
		public void ClaimCollectionReward(string collectionId)
		{
			var completedCollection = collectionsModel.GetCollection(collectionId);
			
			// Both the backend call and GetCollection use CurrentSetId, so collectionId is looked
			// up only within the current set.
			backendService.ClaimCollectionReward(collectionsModel.CurrentSetId, collectionId);
			
			// Only the first entry of the collection's rewards dictionary is granted; First throws
			// if the dictionary is empty.
			var firstRewardItem = completedCollection.rewards.First();
			var collectionReward = rewardService.GetCollectionReward(firstRewardItem.Key, firstRewardItem.Value);
			rewardService.GiveRewardLocally(collectionReward);
			
			// The completion count rises before the items are reset to zero, so the tracked CM
			// value includes this claim and STC reflects the new mastery.
			collectionsModel.AddCompletedCollection(collectionId);
			collectionsModel.ResetCollectionItems(completedCollection);
			
			var parameters = new Dictionary<string, object>();
			parameters[TrackingParameters.COL] = collectionId;
			parameters[TrackingParameters.CM] = collectionsModel.GetCompletions(collectionId);
			parameters[TrackingParameters.STC] = collectionsModel.GetCurrentMastery();
			trackingService.Track("collection_completed__", parameters);
		}
		
		public void ClaimMasteryReward()
		{
			backendService.ClaimMasteryReward();
			
			// With the default argument this picks the first config reward whose iso item is not
			// yet recorded, without checking mastery. Recording it afterwards moves the next call
			// on to the following reward.
			var masteryReward = collectionsModel.GetNextMasteryReward();
			var itemRewardIsoId = masteryReward.iso_item;
			var rewardItem = rewardService.GetCollectionsMasteryReward(itemRewardIsoId);
			rewardService.GiveRewardLocally(rewardItem);
			
			collectionsModel.AddClaimedMasteryReward(itemRewardIsoId);
		}
		
		public UnityEngine.Sprite GetSprite(string name, string setId = null)
		{
			// A null setId falls back to the current set.
			setId = setId ?? collectionsModel.CurrentSet.id;
			CollectionsBundle bundle = collectionsService.GetBundle(setId);
			UnityEngine.Sprite sprite = bundle.GetSprite(name);
			
			return sprite;
		}

		public void AddCollectionItemReward(List<string> possibleExtraRewards)
		{
			if (!IsFeatureActive)
			{
				return;
			}

			// The item is added when the model's probability is at least the random roll. For
			// example, probability 0.2 and a roll of 0.15 adds it.
			var probability = collectionsModel.GetProbability();
			
			var rand = random.Value;
			if (probability >= rand)
			{
				// The list is held to at most three entries by dropping its last one first. A list
				// of three stays at three, with "collectionItem" last.
				if (possibleExtraRewards.Count >= 3)
				{
					possibleExtraRewards.RemoveAt(possibleExtraRewards.Count - 1);
				}
				possibleExtraRewards.Add("collectionItem");
			}
		}
	}
}
