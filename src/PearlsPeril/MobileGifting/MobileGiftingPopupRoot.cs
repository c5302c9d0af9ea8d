/*
 * Shows the successful gift redemption. SetReward fills the reward views first: the prefab
 * instance is reused for the first reward and clones are made for the rest. Show then scales those
 * views in one after another and loads the sponsors bundle through the gifting service. When the
 * bundle arrives, the loading spinner is hidden and the default sponsor image fades in. Show keeps
 * running until the popup is disabled and then drops the bundle's cached assets, so callers that
 * yield on Show resume only after the popup closes.
 */
using Alsanor.UI;
using Alsanor.Coroutines;

using UnityEngine;
using System.Collections.Generic;
using DG.Tweening;
using System.Collections;
using PearlsPeril.Shared;
using PearlsPeril.Localization;
using PearlsPeril.GameState;
using UnityEngine.UI;
using Alsanor.Signals;
using PearlsPeril.Tracking;
using Alsanor.MinMVC;


namespace PearlsPeril.MobileGifting
{
	public class MobileGiftingPopupRoot : ABaseSceneRoot
	{
		[SerializeField]
		private GameObject rewardItem;

		[SerializeField]
		private GameObject loadingSpinner;

		[SerializeField]
		private Image sponsorImage;

		[SerializeField]
		private float scaleTweenDuration = 0.3f;

		[Inject]
		public ILocalizationService localizationService;

		[Inject]
		public IMobileGiftingService mobileGiftingService;

		private readonly List<GameObject> rewardItemViews = new List<GameObject>();

		private const string DEFAULT_SPONSOR = "alsanor";


		public void SetReward (Reward<Resource>[] rewards)
		{
			rewardItemViews.Clear ();
			// The first reward fills the serialized rewardItem itself. Each later reward gets a
			// new instance under the same parent, so three rewards give the template plus two
			// clones.
			bool usePrefabItem = true;

			foreach (Reward<Resource> reward in rewards) {
				var item = usePrefabItem ? rewardItem : Object.Instantiate(rewardItem); 

				item.GetComponent<RectTransform> ().SetParent (rewardItem.transform.parent, false);
				usePrefabItem = false;


				Resource rewardResource = reward.Item;
				ResourceType type = rewardResource.Type;
				string resourceName = rewardResource.Name;

				var amountView = item.GetComponent<RewardAmountView> ();
				var rewardView = item.GetComponent<ResourceRewardView> ();

				if (type == ResourceType.IsoItem)
				{
					amountView.SetAmount (localizationService.GetIsoItemName (resourceName));
					rewardView.SetIsoItemName (resourceName);
				}
				else
				{
					int id = rewardResource.Id;
					int amount = rewardResource.Amount;
					// The excluded material id falls through to the SHARED- icon branch, which is
					// chosen by the resource name.
					if (type == ResourceType.Material && id != 25 /* material-id of purple pearls */)
					{
						rewardView.SetMaterialIcon(string.Format("Material-{0}", id));
						amountView.SetAmount (string.Format("x{0}", amount));
					}
					else
					{
						string iconName = GetIconName (resourceName);
						rewardView.SetIcon (string.Format ("SHARED-{0}", iconName));
						amountView.SetAmount (string.Format ("x{0}", amount));
					}
				}

				rewardItemViews.Add (item);
			}
		}

		/// <summary>
		/// Maps reward names, compared in lower case, to icon names that differ. For example
		/// "Unlimited_Energy_60" gives "unlimited-energy". Any other name is returned unchanged,
		/// with its original casing.
		/// </summary>
		public static string GetIconName(string rewardItemName)
		{
			switch (rewardItemName.ToLower()) {
			case "unlimited-energy_60":
			case "unlimited_energy_60":
				return "unlimited-energy";
			case "ticket":
				return "tickets";
			default:
				return rewardItemName;
			}
		}


		/// <summary>
		/// The reward animation starts before the bundle download, so items appear while the
		/// spinner is still showing.
		/// </summary>
		public IEnumerator Show()
		{
			AnimateInRewards ();

			var sponsorBundleRoutine = mobileGiftingService.LoadSponsorsBundle ();

			yield return sponsorBundleRoutine;

			loadingSpinner.SetActive (false);

			MobileGiftingSponsorsBundle sponsorBundle = sponsorBundleRoutine.ReturnValue;

			sponsorImage.SetSprite (sponsorBundle.GetSprite (DEFAULT_SPONSOR));
			sponsorImage.SetAlpha (0f);
			sponsorImage.gameObject.SetActive (true);

			sponsorImage.DOFade (1f, 0.3f);

			yield return onDisabledSignal.Await ();

			// Runs only after onDisabledSignal fires, so the sprite stays usable for as long as
			// the popup is visible.
			sponsorBundle.Destroy ();
		}

		private void AnimateInRewards()
		{
			for (int i = 0; i < rewardItemViews.Count; i++) {
				var rewardItemView = rewardItemViews[i];

				rewardItemView.SetActive (true);
				rewardItemView.transform.localScale = Vector3.zero;
				// Items are staggered by one tween duration each. With 0.3 s the delays are -0.15,
				// 0.15, 0.45 and so on.
				rewardItemView.transform.DOScale (Vector3.one, scaleTweenDuration)
							.SetDelay (i * scaleTweenDuration - scaleTweenDuration / 2);
			}
		}
    }
}
