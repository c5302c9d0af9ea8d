/*
 * Plays the feedback shown over island items: floating currency text, particles flying to HUD
 * targets, and sounds. Between Awake and OnDestroy it listens for finished items, showing a coin
 * cost for plants, then the prestige gain, then an optional reward two seconds later. Text objects
 * and particle controllers are instantiated anew for each effect at the item's view position.
 */
using System;
using System.Collections;
using PearlsPeril.GameState;
using PearlsPeril.Island.IsoItems;
using PearlsPeril.Localization;
using PearlsPeril.Shared;
using TMPro;
using UnityEngine;
using Alsanor.MinMVC;
using Alsanor.Signals;
using Shared.Audio;

namespace PearlsPeril.Island
{
	public class IsoItemEffectsController : ContextBehaviour
	{
		public CurrencyParticlesController prestigeParticleSystem;
		public CurrencyParticlesController coinsParticleSystem;
		public CurrencyParticlesController cashParticleSystem;
		public CurrencyParticlesController energyParticleSystem;
		public GameObject textEffect;
		/// <summary>
		/// Depth given to reward text so it draws in front of the island items.
		/// </summary>
		private const int FOREGROUND_DEPTH = -9000;
		private const int DEFAULT_MAX_PARTICLES = 5;

		/// <summary>
		/// Currency ids handled here; any other id makes GetParticleController throw.
		/// </summary>
		private const int CoinId = 0;
		private const int CashId = 1;
		private const int PrestigeId = 3;
		private const int EnergyId = 4;

		public RectTransform cashParticleTarget;
		public RectTransform coinsParticleTarget;
		public RectTransform energyParticleTarget;
		public RectTransform prestigeParticleTarget;

		[Inject]
		public IIsoItemManager isoItemManager;

		[Inject]
		public ILocalizationService localizationService;

		[Inject]
		public IIsoItemViewControllerService isoItemViewControllerService;

		[HideInInspector]
		[Inject]
		public AudioController audioController;

		/// <summary>
		/// One shared signal, assigned as the stop callback of every particle controller this class
		/// creates.
		/// </summary>
		public PPSignal OnParticleEffectComplete = new PPSignal();

		private readonly Color32 prestigeColor = new Color32(255, 155, 211, 255);

		private readonly Color32 currencyColor = new Color32(230, 205, 110, 255);

		private void Awake()
		{
			// Injection must come first, because the listener is registered on the injected item
			// manager.
			Context.Inject(this);

			isoItemManager.IsoItemFinished.AddListener(PlayPrestigeAndCoinCostEffects);
		}

		private void OnDestroy()
		{
			isoItemManager.IsoItemFinished.RemoveListener(PlayPrestigeAndCoinCostEffects);
		}

		private GameObject GetTextEffectObject()
		{
			return Instantiate(textEffect, transform, false);
		}

		private void ShowRewardText(IsoItem item, int currencyAmount, int currencyType, int offsetY = 0)
		{
			var effectObject = GetTextEffectObject();
			var textMesh = effectObject.GetComponent<TextMeshPro>();
			var isPrestige = currencyType == PrestigeId;
			textMesh.text = FormatCurrencyAmount(currencyAmount, currencyType);
			textMesh.faceColor = isPrestige ? prestigeColor : currencyColor;

			var controller = isoItemViewControllerService.GetViewController(item);
			var pos = controller.GetViewPosition().NewVectorWithYMovedBy(offsetY);
			pos.z = FOREGROUND_DEPTH;
			effectObject.transform.position = pos;
			effectObject.gameObject.SetActive(true);
		}

		private string FormatCurrencyAmount(int amount, int currencyType)
		{
			// Zero and negative amounts both get "-": -25 gives "- 25" and 10 gives "+ 10", each
			// followed by the localized currency name.
			var plusMinusSign = amount <= 0 ? "-" : "+";
			var currencyName = localizationService.GetTextForResource(ResourceType.Currency, currencyType);
			var formattedNumber = localizationService.FormatNumber(Math.Abs(amount));
			return string.Format("{0} {1} {2}", plusMinusSign, formattedNumber, currencyName);
		}

		private void PlayCoinsGainedTextEffect(IsoItem item, int coinsAmount)
		{
			ShowRewardText(item, coinsAmount, CoinId);
		}

		private CurrencyParticlesController GetParticleController(int currencyId)
		{
			CurrencyParticlesController controller;

			switch (currencyId)
			{
				case CashId:
					controller = Instantiate(cashParticleSystem);
					controller.targetRectTransform = cashParticleTarget;
					break;
				case CoinId:
					controller = Instantiate(coinsParticleSystem);
					controller.targetRectTransform = coinsParticleTarget;
					break;
				case EnergyId:
					controller = Instantiate(energyParticleSystem);
					controller.targetRectTransform = energyParticleTarget;
					break;
				case PrestigeId:
					controller = Instantiate(prestigeParticleSystem);
					controller.targetRectTransform = prestigeParticleTarget;
					break;
				default:
					throw new Exception("Particle FX for Currency ID not suppported: ID = " + currencyId);
			}

			// Particle controllers are parented to this object, keeping their local transform
			// values.
			controller.transform.SetParent(transform, false);
			return controller;
		}

		/// <summary>
		/// The text shows the reward's own amount, while the particle count is limited by the
		/// amount argument; coins get the coin drop sound and all other currencies the chest sound.
		/// </summary>
		public void PlayAssociatedParticles(IsoItem item, Reward<Resource> reward, int amount)
		{
			ShowRewardText(item, reward.Item.Amount, reward.Item.Id);
			PlayParticles(item, reward.Item.Id, amount);
			if (reward.Item.Id == CoinId)
			{
				audioController.PlaySFX("iso_resource_coins_drop.mp3");
			}
			else
			{
				audioController.PlaySFX("ho_highscore_chest.mp3");
			}
		}

		private void PlayParticles(IsoItem item, int currencyId, int amount = DEFAULT_MAX_PARTICLES)
		{
			var controller = isoItemViewControllerService.GetViewController(item);
			var pos = controller.GetViewPosition();
			var particleController = GetParticleController(currencyId);
			// The count never exceeds the prefab's maximum; a prestige gain of 2 shows at most 2
			// particles.
			particleController.maxParticles = Math.Min(particleController.maxParticles, amount);
			particleController.transform.position = pos.NewVectorWithZ(0);
			particleController.gameObject.SetActive(true);

			// Replaces any previous stop callback with the shared completion signal.
			particleController.OnStopped = OnParticleEffectComplete;
		}

		public void ShowCoinCostTextEffect(IsoItem item)
		{
			// Shown as a negative amount, so the text reads as a cost.
			if (item.Config.coins > 0)
			{
				ShowRewardText(item, -item.Config.coins, CoinId);
			}
		}

		/// <summary>
		/// Plants and decorations show their sales revenue and buildings their contract coins.
		/// Other categories show no text, but all items get coin particles and the sound.
		/// </summary>
		public void PlayCoinEffects(IsoItem item)
		{
			if (item.IsPlant || item.IsDecoration)
			{
				PlayCoinsGainedTextEffect(item, item.Config.sales_revenue);
			}
			else if (item.IsBuilding)
			{
				PlayCoinsGainedTextEffect(item, item.Config.contract.coins);
			}

			PlayParticles(item, CoinId, DEFAULT_MAX_PARTICLES);
			audioController.PlaySFX("iso_resource_coins_drop.mp3");
		}

		public void PlayPrestigeAndCoinCostEffects(IsoItem item, Reward<Resource> reward = null)
		{
			// The coin cost routine runs to its end before the prestige routine starts.
			StartCoroutine(PlayCoinCostEffectRoutine(item).ContinueWith(() => PlayPrestigeEffectsRoutine(item, reward)));
		}

		public void PlayPrestigeEffects(IsoItem item, Reward<Resource> reward = null)
		{
			StartCoroutine(PlayPrestigeEffectsRoutine(item, reward));
		}

		private IEnumerator PlayCoinCostEffectRoutine(IsoItem item)
		{
			// Only plants show a coin cost, and only plants add the 1.2 s pause before the
			// prestige effect.
			if (item.IsPlant) //plants cost coins, decos cost nothing, buildings follow a different structure
			{
				ShowCoinCostTextEffect(item);
				yield return new WaitForSeconds(1.2f);
			}
		}

		private IEnumerator PlayPrestigeEffectsRoutine(IsoItem item, Reward<Resource> reward)
		{
			// item.Level is the level just reached; with prestige 30 at level 2 and 20 at level 1
			// this shows +10 and up to 10 particles.
			var gainedPrestige = item.Config.GetPrestigeDeltaToNextLevel(item.Level);
			ShowRewardText(item, gainedPrestige, PrestigeId);
			PlayParticles(item, PrestigeId, gainedPrestige);
			audioController.PlaySFX("iso_resource_prestige_drop.mp3");

			if (reward != null)
			{
				// The optional reward follows two seconds after the prestige effect and is capped
				// at 5 particles.
				yield return new WaitForSeconds(2f);
				ShowRewardText(item, reward.Item.Amount, reward.Item.Id);
				PlayParticles(item, reward.Item.Id, 5);
			}
		}
	}
}
