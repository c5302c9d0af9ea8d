/*
 * Fills the reward panel shown after a scene: a coin amount and a list of extra reward slots, each
 * with an amount, localized name, icon and chest art. When a coin or treasure booster is active,
 * the totals are split into a base half and a "+half" bonus, and a multiplier image gets a punch
 * animation. Booster token rewards also queue icon clones into one shared DOTween sequence that
 * flies them to the HUD. SetupWithCoinsAndRewards builds that sequence during the treasure pass
 * and starts it afterwards.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PearlsPeril.Config;
using PearlsPeril.GameState;
using PearlsPeril.Collections;
using PearlsPeril.Shared;
using PearlsPeril.Localization;
using UnityEngine;
using UnityEngine.UI;
using Shared.Audio;
using Alsanor.MinMVC;
using Alsanor.UguiExtensions.SpriteLibrary;
using DG.Tweening;
using PearlsPeril.BoosterTokens;

namespace PearlsPeril.HOScene
{
	public class ExtraRewardsPanel : ContextBehaviour
	{
		[SerializeField] SpriteLibrary materialSprites;
		[SerializeField] SpriteLibrary tokenRewardSprite;
		[SerializeField] SpriteLibrary chestSprites;
		[SerializeField] Sprite coinSprite;
		[SerializeField] Sprite cashSprite;
		[SerializeField] Sprite energySprite;
		[SerializeField] Sprite ticketSprite;
		[SerializeField] Image coinMultiplierImage;
		[SerializeField] Image treasureMultiplierImage;
		[SerializeField] TMPro.TextMeshProUGUI coinRewardLabel;
		[SerializeField] TMPro.TextMeshProUGUI coinDoubleAmountLabel;
		[SerializeField] Transform extraRewardSlotsPanel;
		[SerializeField] ScoreExtraRewardSlot rewardsSlotPrefab;
		[SerializeField] Transform boosterTokensRootTransform;
		
		[Inject]
		public IConfigService configService;

		[Inject]
		public CollectionsService collectionsService;

		[Inject]
		public ILocalizationService localizationService;

		[Inject][HideInInspector]
		public AudioController audioController;

		Sequence boosterFlySequence;

		void Awake()
		{
			Context.Inject(this);
		}

		void OnDestroy()
		{
			// Killing a pending sequence stops its callbacks from touching objects after the panel
			// is gone.
			if (HasBoosterFlySequence)
			{
				boosterFlySequence.Kill();
			}
		}
		public void SetupWithCoinsAndRewards(int coinsAmount, List<Resource> rewards, BoosterTokenType activeBoosterType)
		{
			ShowCoinReward(coinsAmount, activeBoosterType);
			ShowTreasureReward(rewards, activeBoosterType);
			
			// The sequence exists only if at least one booster token reward was shown. The final
			// callback clears the field, so a later setup builds a new sequence.
			if (HasBoosterFlySequence)
			{
				boosterFlySequence.AppendCallback(() => boosterFlySequence = null);
				boosterFlySequence.Play();
			}
		}

		void ShowCoinReward(int coinsAmount, BoosterTokenType activeBoosterType)
		{
			coinRewardLabel.text = $"{coinsAmount}";
			bool hasCoinBooster = activeBoosterType == BoosterTokenType.COINS;

			if (hasCoinBooster)
			{
				AnimateMultiplierImage(coinMultiplierImage);
				// The passed amount already includes the doubling, so it is shown as two halves:
				// 10 coins displays "5" with "+5".
				coinRewardLabel.text = $"{coinsAmount / 2}";
				coinDoubleAmountLabel.text = $"+{coinsAmount / 2}";
			}

			coinMultiplierImage.gameObject.SetActive(hasCoinBooster);
			coinDoubleAmountLabel.gameObject.SetActive(hasCoinBooster);
		}

		void ShowTreasureReward(List<Resource> rewards, BoosterTokenType activeBoosterType)
		{
			List<ScoreExtraRewardSlot> rewardSlots = GetExtraRewardSlots(rewards.Count);

			MaterialsConfig materialConfigs = configService.Get<MaterialsConfig>();
			for (int i = 0; i < rewards.Count; i++)
			{
				Resource extraReward = rewards[i];
				ScoreExtraRewardSlot rewardSlot = rewardSlots[i];
				int amountString = extraReward.Amount;

				if (activeBoosterType == BoosterTokenType.TREASURE)
				{
					// As with coins, the treasure booster splits each reward amount into a
					// displayed base and a "+" bonus label.
					amountString = extraReward.Amount / 2;
					rewardSlot.doubleAmountLabel.gameObject.SetActive(true);
					rewardSlot.doubleAmountLabel.text = $"+{amountString}";
				}
				else
				{
					rewardSlot.doubleAmountLabel.gameObject.SetActive(false);
				}
				
				rewardSlot.amountLabel.text = $"{amountString}";
				rewardSlot.nameLabel.text = localizationService.GetText(extraReward.LocalizedNameKey);

				switch (extraReward.Type)
				{
					case ResourceType.Material:
						string materialSprite = $"Material-{extraReward.Id}";
						Sprite ticketOrMaterialSprite = extraReward.Id == 25 ? ticketSprite : materialSprites[materialSprite];
						rewardSlot.image.SetSprite(ticketOrMaterialSprite);
						break;
					case ResourceType.CollectionItem:
						string collectionSprite = $"item_{extraReward.Id}";
						Sprite itemSprite = collectionsService.FindSprite(collectionSprite);
						rewardSlot.image.SetSprite(itemSprite);
						break;
					case ResourceType.BoosterToken:
						// The sprite key is the first two underscore-separated parts of Name, so
						// "a_b_c" gives "a_b". Name must contain at least one underscore.
						string spriteName = extraReward.Name.Split('_')[0] + "_" + extraReward.Name.Split('_')[1];
                        Sprite tokenSprite = tokenRewardSprite[spriteName];
                        rewardSlot.image.SetSprite(tokenSprite);
                        AnimateFlightToHud(rewardSlot);
                        break;
					default:
						// Every resource type not handled above falls through to the currency
						// lookup, which throws for ids it doesn't map.
						rewardSlot.image.SetSprite(SpriteForCurrency(extraReward.Id));
						break;
				}

				SetChestImage(rewardSlot, extraReward, materialConfigs);
			}

			// With no rewards, the treasure multiplier stays hidden even when that booster is
			// active.
			if (activeBoosterType == BoosterTokenType.TREASURE && rewards.Count > 0)
			{
				treasureMultiplierImage.gameObject.SetActive(true);
				AnimateMultiplierImage(treasureMultiplierImage);
			}
			else
			{
				treasureMultiplierImage.gameObject.SetActive(false);
			}
		}

		void AnimateFlightToHud(ScoreExtraRewardSlot slot)
		{
			// The first booster slot creates the sequence with a 2.5 second lead-in; later slots
			// append to that same sequence.
			if(!HasBoosterFlySequence) 
			{
				boosterFlySequence = DOTween.Sequence();
				boosterFlySequence.AppendInterval(2.5f);
			}
			
			Image slotIconClone = Instantiate(slot.image, slot.transform);
			slotIconClone.gameObject.SetActive(false);
			
			// Each clone stays hidden until its turn, then starts a 1.2 s move to the HUD anchor.
			// The appended 1.5 s scale-down holds back the next clone, so the icons fly one after
			// another.
			boosterFlySequence.AppendCallback(()=>
			                                  {
				slotIconClone.gameObject.SetActive(true);
				slotIconClone.transform.DOMove(boosterTokensRootTransform.position, 1.2f).SetEase(Ease.OutBack);
			}).Append(slotIconClone.transform.DOScale(Vector3.zero, 1.5f).SetEase(Ease.OutSine))
			  .AppendCallback(() => Destroy(slotIconClone));
		}
		
		bool HasBoosterFlySequence 
		{ 
			get { return boosterFlySequence != null; } 
		}

		void AnimateMultiplierImage(Image image)
		{
			// A 0.7 s punch with 2 vibrations, starting after a 0.5 s delay.
			image.gameObject.transform.DOPunchScale(Vector3.one, 0.7f, 2, 0.3f).SetDelay(0.5f);
		}

		void SetChestImage(ScoreExtraRewardSlot slot, Resource reward, MaterialsConfig configs)
		{
			// Chest colour defaults to wood. Materials get gold when rare or when their config id
			// is 1; currency ids 1 and 4 get diamond; collection items get blue; booster tokens
			// keep wood. The open sprite uses the closed name plus "-open".
			string rarity = "wood";
			
			if (reward.Type == ResourceType.Material)
			{
				var materialConfig = configs.GetConfig(reward.Id);
				if (materialConfig.Rarity == Rarity.rare || materialConfig.id == 1)
				{
					rarity = "gold";
				}
			}
			else if (reward.Type == ResourceType.Currency)
			{
				if (reward.Id == 4 || reward.Id ==1)
				{
					rarity = "diamond"; 
				}
			}
			else if (reward.Type == ResourceType.CollectionItem)
			{
				rarity = "blue";
			} 
			
			string chestClosed = $"SHARED-{rarity}-chest";
			slot.chestClosed.SetSprite(chestSprites[chestClosed]);
			slot.chestOpen.SetSprite(chestSprites[$"{chestClosed}-open"]);
		}
		
		List<ScoreExtraRewardSlot> GetExtraRewardSlots(int count)
		{
			List<ScoreExtraRewardSlot> rewardSlots = extraRewardSlotsPanel
				.GetComponentsInChildren<ScoreExtraRewardSlot>(true).ToList();

			// Existing children are reused, including inactive ones: the first count are shown and
			// the rest hidden. Only the shortfall is instantiated, so 2 existing slots and 4
			// rewards add 2 new ones. The returned list can be longer than count.
			for (int i = 0; i < rewardSlots.Count; i++)
			{
				rewardSlots[i].gameObject.SetActive(i < count);
			}

			for (int i = rewardSlots.Count; i < count; i++)
			{
				GameObject rewardSlotObj = Instantiate(rewardsSlotPrefab.gameObject);
				rewardSlotObj.transform.SetParent(extraRewardSlotsPanel, false);

				ScoreExtraRewardSlot slot = rewardSlotObj.GetComponent<ScoreExtraRewardSlot>();
				rewardSlots.Add(slot);

				rewardSlotObj.SetActive(true);
			}
		
			// The chest sound plays once per call, not once per slot.
			if (count > 0)
			{
				// If there is treasure available, play the sound!
				audioController.PlaySFX("ho_highscore_chest.mp3", true, 1f, 1f);
			}
				
			return rewardSlots;
		}

		Sprite SpriteForCurrency(int currencyId)
		{
			switch (currencyId)
			{
				case 0: return coinSprite;
				case 1: return cashSprite;
				case 4: return energySprite;
				// Only ids 0, 1 and 4 have sprites.
				default: throw new UnityException("ExtraRewardsPanel: Unknown currency id: " + currencyId);
			}
		}
	}
}
