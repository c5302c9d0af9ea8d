/*
 * Handles redeeming a gift link that has been stored in player prefs. TryImmediateGiftRedeem or
 * the gifting trigger starts RedeemActiveGiftLinkRoutine. That routine runs RedeemGiftLink, which
 * either builds an empty-code response or asks the backend, then tracks the result and clears the
 * stored link. The response then picks the popup: ShowErrorPopup shows the invalidation reason,
 * and ShowSuccessPopup turns the changed resources into rewards. Rewards are handed out only after
 * the success popup closes. The success popup also calls back into LoadSponsorsBundle for its
 * sponsor image.
 */
using System.Collections;
using System;
using System.Linq;
using System.Collections.Generic;
using UnityEngine;
using Alsanor.MinMVC;
using Alsanor.Signals;
using Alsanor.UnityFramework;
using PearlsPeril.Shared;
using PearlsPeril.Island;
using PearlsPeril.Island.Inventory;
using PearlsPeril.Backend;
using Alsanor.Coroutines;
using PearlsPeril.Tracking;
using PearlsPeril.GameState;
using Alsanor.Services.ErrorAnalytics;

namespace PearlsPeril.MobileGifting
{
	public class MobileGiftingService : IMobileGiftingService
	{
		[Inject]
		public IContext context;

		[Inject] 
		public IGeneralBackendService backendService;

		[Inject]
		public PPDownloadService ppDownloadService;

		[Inject]
		public IFeaturesService featuresService;

		[Inject]
		public TrackingService trackingService;

		[Inject]
		public RewardService rewardService;

		[Inject]
		public IPlayerPrefsService playerPrefsService;

		[Inject]
		public IWooroutineRunner wooroutineRunner;

		[Inject]
		public ISceneManager sceneManager;

		[Inject]
		public IRecentlyAddedRewardables recentlyAddedRewardables;


		public MobileGiftingService()
		{
		}

		public virtual string ActiveGiftLink
		{
			get 
			{
				return playerPrefsService.Data.giftLinksInfo.activeGiftLink;
			}
			set
			{
				playerPrefsService.Save((data) => data.giftLinksInfo.activeGiftLink = value, false);
			}
		}

		/// <summary>
		/// Redeems at once only when the island UI is loaded and its trigger manager is idle.
		/// Otherwise nothing happens and the stored link waits for the trigger.
		/// </summary>
		public void TryImmediateGiftRedeem()
		{
			var islandRoot = sceneManager.Get<IslandUIRoot> ();
			if (islandRoot != null && !islandRoot.triggerManager.IsExecuting)
			{
				wooroutineRunner.StartCoroutine (RedeemActiveGiftLinkRoutine ());
			}
		}

		/// <summary>
		/// The wooroutine makes the response yielded at the end of RedeemGiftLink readable through
		/// ReturnValue. That response decides which popup is shown.
		/// </summary>
		public IEnumerator RedeemActiveGiftLinkRoutine ()
		{
			var woo = wooroutineRunner.StartWooroutine<GiftRedeemResponse> (RedeemGiftLink());
			yield return woo;

			if (!woo.ReturnValue.IsReceiptValid)
			{
				yield return ShowErrorPopup(woo.ReturnValue.invalidationReason);
			}
			else
			{
				yield return ShowSuccessPopup(woo.ReturnValue.changes);
			}
		}

		public virtual bool IsFeatureEnabled
		{
			get
			{
				return featuresService.IsFeatureEnabled (FeatureType.MOBILE_GIFTING);
			}
		}

		public virtual bool HasGiftLink ()
		{
			return ActiveGiftLink != null;
		}

		public virtual IEnumerator RedeemGiftLink()
		{
			GiftRedeemResponse redeemResponse;
			// A null or whitespace-only link skips the backend call. The locally built response
			// carries an error and lets UpdateInvalidationReason set its reason.
			if(ActiveGiftLink == null || ActiveGiftLink.Trim().Equals(string.Empty))
			{
				redeemResponse = new GiftRedeemResponse();
				redeemResponse.error = "gift code empty";
				redeemResponse.UpdateInvalidationReason();
			}
			else
			{
				var giftRedeemRoutine = backendService.RedeemGift (ActiveGiftLink);
				yield return giftRedeemRoutine;
				redeemResponse = giftRedeemRoutine.ReturnValue;
			}

			// Tracking must run before the link is cleared, because it reads ActiveGiftLink as the
			// gift id. Clearing happens for failed codes too, so HasGiftLink turns false and the
			// trigger does not retry.
			TrackGiftRedeemed (ActiveGiftLink, redeemResponse);

			ActiveGiftLink = null;

			// This last yield is the value RedeemActiveGiftLinkRoutine reads as ReturnValue.
			yield return redeemResponse;
		}

		public IEnumerator ShowSuccessPopup(Dictionary<string,int> resources)
		{
			var loadRoutine = sceneManager.LoadSceneAndAwaitInitialization<MobileGiftingPopupRoot> (true, true);
			yield return loadRoutine;
			var popup = loadRoutine.ReturnValue;

			var rewardsList = rewardService.GetMobileGiftingRewards (resources);
			var rewards = rewardsList.ToArray ();
			popup.SetReward (rewards);
			popup.gameObject.SetActive (true);
			yield return popup.Show ();

			// Rewards are granted after popup.Show returns, which is after the popup has been
			// disabled. The inventory opens on the rewardables tab only if at least one reward is
			// an iso item.
			GiveRewards (rewards);
			bool rewardsContainIsoItem = rewards.Any(x=> x.Item.Type == ResourceType.IsoItem);
			if (rewardsContainIsoItem)
			{
				context.Get<OpenInventory> ().Execute (InventoryTabType.Rewardables);
			}
		}

		private void TrackGiftRedeemed(string giftId, GiftRedeemResponse redeemResponse)
		{
			if (redeemResponse.IsReceiptValid) 
			{
				TrackGiftRecieved (giftId, redeemResponse.changes);
			} 
			else 
			{
				var parameters = new Dictionary<string, object>();
				parameters["error"] = redeemResponse.error;
				parameters["invalidation_reason"] = redeemResponse.invalidationReason.ToString();

				Alsanor.Services.ErrorAnalytics.Log.Warning("Failed to redeem gift link", "Code: " + giftId, parameters);
			}
		}

		private void TrackGiftRecieved(string giftId, Dictionary<string,int> rewards)
		{
			var parameters = new Dictionary<string, object>();
			parameters [TrackingParameters.GIFT_ID] = giftId;

			var kvPairs = rewards.ToArray();
			// Parameters are numbered from 1 in the dictionary's enumeration order. For example,
			// {"Coins":50, "Ticket":2} gives TYPE1 "coins", DESCRIPTION1 "50", TYPE2 "ticket" and
			// DESCRIPTION2 "2".
			for (int i = 1; i <= kvPairs.Length; i++) 
			{
				var kvPair = kvPairs [i - 1];
				parameters [TrackingParameters.TYPE + i] = kvPair.Key.ToLower();
				parameters [TrackingParameters.DESCRIPTION + i] = kvPair.Value.ToString();
			}

			trackingService.Track("gifting__", parameters);
		}

		public IEnumerator ShowErrorPopup(GiftRedeemResponse.InvalidationReason returnValueInvalidationReason)
		{
			var loadRoutine = sceneManager.LoadSceneAndAwaitInitialization<InvalidGiftReceiptPopupRoot> (true, true);
			yield return loadRoutine;
			var popup = loadRoutine.ReturnValue;

			popup.SetInvalidationReason (returnValueInvalidationReason);

			yield return popup.onDisabledSignal.Await ();
		}

		public Wooroutine<MobileGiftingSponsorsBundle> LoadSponsorsBundle()
		{
			return wooroutineRunner.StartWooroutine<MobileGiftingSponsorsBundle>(LoadRoutine());
		}

		private IEnumerator LoadRoutine()
		{
			// Builds "mobile_gifting/sponsors." followed by the device resolution. The same folder
			// and resolution appear in the keys that MobileGiftingSponsorsBundle looks up.
			string url = string.Format ("{0}/{1}.{2}", MobileGiftingSponsorsBundle.MOBILE_GIFTING_BUNDLE_FOLDER, MobileGiftingSponsorsBundle.SPONSORS_BUNDLE_FILENAME, PPAdapters.Device.Resolution);

			var downloadRequest = ppDownloadService.LoadAssets (new string[]{ url }, true, false, AssetVersionMode.UseServerVersionPrimarily);
			yield return downloadRequest;
			var loadedAssetBundle = downloadRequest.GetAssetBundle (url);

			var sponsorsBundle = new MobileGiftingSponsorsBundle (loadedAssetBundle);
			context.Inject (sponsorsBundle);

			// The bundle's assets have already been copied into the cache by the constructor.
			// Unload(false) frees the bundle but keeps those loaded objects alive.
			loadedAssetBundle.Unload (false);
			yield return sponsorsBundle;
		}

		private void GiveRewards(IEnumerable<Reward<Resource>> rewards)
		{
			foreach (var reward in rewards)
			{
				rewardService.GiveRewardLocally (reward);

				if (reward.Item.Type == ResourceType.IsoItem)
				{
					// Requires IslandUIRoot to be loaded. This runs once for each iso-item reward.
					sceneManager.Get<IslandUIRoot> ().islandUIView.SetupInventoryNotification ();
				}
			}
		}
    }
}
