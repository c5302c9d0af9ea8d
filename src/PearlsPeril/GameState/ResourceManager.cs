/*
 * Reads and changes the player's currencies, materials and booster tokens, all held in the
 * GameStateData from gameStateService. Pay checks a Price through CheckPrice. On a shortfall,
 * HandlePaymentFailed starts the out-of-currency flow for cash or coins and loads the payment
 * error scene for anything else. On success, Pay subtracts each resource through UpdateResource,
 * which routes by resource type and raises the matching changed event. Buying missing materials
 * prices the shortfall in cash from MaterialsConfig, charges it, then adds the shortfall to the
 * inventory and can report it to the backend.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PearlsPeril.Backend;
using PearlsPeril.Config;
using PearlsPeril.GameStateServices;
using PearlsPeril.Island;
using PearlsPeril.Logging;
using PearlsPeril.Shop;
using PearlsPeril.Tracking;
using UnityEngine;
using Alsanor.MinMVC;
using Alsanor.UnityFramework;

namespace PearlsPeril.GameState
{
	public class ResourceManager : IResourceManager
	{
		/// <summary>
		/// Tickets are stored as this inventory material: Tickets reads it, and AddMaterial raises
		/// TicketsChanged instead of MaterialsChanged for it.
		/// </summary>
		const int TICKET_MATERIAL_ID = 25;

		// Inject
		[Inject]
		public IGameStateService gameStateService;

		[Inject]
		public IGeneralBackendService backendService;

		[Inject]
		public IConfigService configService;

		[Inject]
		public EnergyManager energyManager;

		[Inject]
		public OutOfCurrencyFlow outOfCurrencyFlow;

		[Inject]
		public ISceneManager sceneManager;

		[Inject]
		public IIsoItemManager isoItemManager;

		[Inject]
		public ILog log;

		#region Events

		/// <summary>
		/// Each event starts with an empty delegate, so it can be raised without a null check even
		/// with no subscribers.
		/// </summary>
		public event ResourceChangedHandler CoinsChanged = delegate { };
		public event ResourceChangedHandler CashChanged = delegate { };
		public event ResourceChangedHandler TicketsChanged = delegate { };
		public event ResourceChangedHandler PrestigeChanged = delegate { };
		public event ResourceChangedHandler BadgesChanged = delegate { };

		public event MaterialChangedHandler MaterialsChanged = delegate { };

		#endregion

		#region Properties

		/// <summary>
		/// Re-read on every access, so a GameStateData that the state service swaps in through
		/// Update is used at once.
		/// </summary>
		GameStateData gameData {
			get { return gameStateService.GameData; }
		}

		public int Badges
		{
			get
			{
				return GetCurrencyAmount(CurrencyId.BADGES);
			}
		}

		public int Cash
		{
			get
			{
				return GetCurrencyAmount(CurrencyId.CASH);
			}
		}

		public int Coins
		{
			get
			{
				return GetCurrencyAmount(CurrencyId.COINS);
			}
		}

		public int MaxPrestige
		{
			get { return gameData.max_prestige; }
		}

		public int Prestige
		{
			get
			{
				return gameData.prestige;
			}
			set
			{
				// The change is taken before assigning, and max_prestige only ever rises; for
				// example, with prestige 40 and max 50, setting 60 gives a diff of 20 and a max of
				// 60.
				int diff = value - gameData.prestige;
				gameData.prestige = value;
				gameData.max_prestige = Math.Max(gameData.prestige, gameData.max_prestige);
				PrestigeChanged(gameData.prestige, diff);
			}
		}

		public int Tickets
		{
			get
			{
				return GetNumAvailableMaterials(TICKET_MATERIAL_ID);
			}
		}

		#endregion

		#region Public Methods

		public int CalcCashToBuyMissingMaterial(Resource resource)
		{
			// Only the shortfall is charged: needing 5 while holding 2 costs 3 times the
			// material's configured cash, and holding enough gives 0.
			int amountMissing = resource.Amount - GetNumAvailableMaterials(resource.Id);

			if (amountMissing <= 0)
			{
				return 0;
			}

			return amountMissing * this.configService.Get<MaterialsConfig>().GetConfig(resource.Id).cash;
		}

		public int CalcCashToBuyMissingMaterials(Resource[] resources, int discount = 0)
		{
			int sumCashToBuyMissingMaterials = 0;

			foreach	(Resource resource in resources)
			{
				sumCashToBuyMissingMaterials += CalcCashToBuyMissingMaterial(resource);
			}

			//calculate discount cost
			var cashWithDiscount = sumCashToBuyMissingMaterials - sumCashToBuyMissingMaterials * ( discount * 0.01f);
			return Mathf.CeilToInt(cashWithDiscount);
		}
		public bool BuyMissingMaterial(
			Resource resource,
			GameObject activeShopRoot,
			TrackingSource paymentDetailsTrackingSource,
			bool alreadyPaid = false,
			bool callBackend = true)
		{
			// When nothing is missing the price is 0 cash, which CheckPrice passes and Pay
			// subtracts as 0.
			var price = new Price(Resource.Cash(CalcCashToBuyMissingMaterial(resource)));

			if (!alreadyPaid && !Pay(price, activeShopRoot, paymentDetailsTrackingSource))
			{
				return false;
			}

			// The shortfall is recomputed after paying and only a positive shortfall is added, so
			// holding enough leaves the inventory unchanged.
			int missingMaterialAmount = resource.Amount - this.GetNumAvailableMaterials(resource.Id);

			if (missingMaterialAmount > 0)
			{
				// The local inventory changes first; with callBackend false, only local state is
				// updated.
				this.gameData.inventory.AddAmount(resource.Id, missingMaterialAmount);

				if (callBackend) {
					backendService.Buy(resource.Id, missingMaterialAmount);
				}
			}

			return true;
		}

		public bool BuyMissingMaterials(Resource[] resources, GameObject activeShopRoot, TrackingSource paymentDetailsTrackingSource, int discount = 0, bool callBackend = true)
		{
			// The combined discounted total is charged once, so every per-material call below
			// passes alreadyPaid true to avoid a second charge.
			var price = new Price(Resource.Cash(CalcCashToBuyMissingMaterials(resources, discount)));

			if (!Pay(price, activeShopRoot, paymentDetailsTrackingSource))
			{
				return false;
			}

			foreach (Resource material in resources)
			{
				// The return value is ignored here; with alreadyPaid true, BuyMissingMaterial
				// cannot fail.
				this.BuyMissingMaterial(material, activeShopRoot, paymentDetailsTrackingSource, true, callBackend);
			}

			return true;
		}

		public bool HasAllResourcesToUpgrade(IsoItem isoItem)
		{
			// Checks the price of the next level, not the current one.
			var upgradePrice = isoItem.Config.GetUpgradePrice(isoItem.Level + 1);

			return this.CheckPrice(upgradePrice);
		}

		public bool CheckPrice(Price price)
		{
			// A default Price with a null array counts as unaffordable, while an empty array
			// passes because the loop never runs.
			if (price.Resources == null)
			{
				return false;
			}

			foreach (Resource resource in price.Resources)
			{
				if (!HasResource(resource)) {
					
					return false;
				}
			}

			return true;
		}

		public bool CheckPriceAndShowPopupIfNecessary(Price price, GameObject gameObjectToHide = null, TrackingSource paymentDetailsTrackingSource = null, IsoItemConfig isoItemConfig = null)
		{
			// A null price returns false before CheckPrice, so no popup or scene is shown for it.
			if (price.Resources == null)
			{
				return false;
			}

			if (!CheckPrice(price))
			{
				this.HandlePaymentFailed(price, gameObjectToHide, paymentDetailsTrackingSource, isoItemConfig);

				return false;
			}

			return true;
		}

		public int GetNumAvailableResources(Resource resource)
		{
			// Any type that is neither currency nor booster token, including Material, is counted
			// from the inventory; HasResource instead rejects unknown types.
			switch (resource.Type)
			{
				case ResourceType.Currency:

					return GetCurrencyAmount(resource.Id);
				case ResourceType.BoosterToken:

					return GetBoosterTokenAmount(resource.Id);
				default:

					return GetNumAvailableMaterials(resource.Id);
			}
		}

		public IList<InventoryItem> GetAllAvailableMaterials()
		{
			return gameData.inventory.AsReadOnly();
		}

		#endregion

		#region Private Methods

		/// <summary>
		/// An unknown resource type returns false, so any price that contains one can never be
		/// paid.
		/// </summary>
		bool HasResource(Resource resource)
		{
			switch (resource.Type)
			{
				case ResourceType.Currency:

					return this.HasCurrency(resource.Id, resource.Amount);
				case ResourceType.Material:

					return this.HasMaterial(resource.Id, resource.Amount);
				case ResourceType.BoosterToken:

					return this.HasBoosterToken(resource.Id, resource.Amount);
				default:
					return false;
			}
		}

		bool HasCurrency(int id, int amount)
		{
			return GetCurrencyAmount(id) >= amount;
		}

		int GetNumAvailableMaterials(int materialId)
		{
			return this.gameData.inventory.GetAmount(materialId);
		}

		/// <summary>
		/// Unknown ids return 0.
		/// </summary>
		int GetCurrencyAmount(int id)
		{
			switch (id)
			{
				case CurrencyId.CASH: return gameData.cash;
				case CurrencyId.COINS: return gameData.coins;
				case CurrencyId.BADGES: return gameData.badges;
				case CurrencyId.PRESTIGE: return gameData.prestige;
				// Energy is read live from energyManager instead of from gameData.
				case CurrencyId.ENERGY: return energyManager.CurrentEnergy;
				default: return 0;
			}
		}

		public int GetBoosterTokenAmount(int boosterTokenId)
		{
			// Id 1 maps to unlimited_energy_60 and ids 2–4 to the shorter ones; an unknown id
			// reads as 0 here, but AddBoosterToken throws for the same id.
			switch (boosterTokenId)
			{
				case 2: return gameData.booster_token_inventory.unlimited_energy_5;
				case 3: return gameData.booster_token_inventory.unlimited_energy_10;
				case 4: return gameData.booster_token_inventory.unlimited_energy_15;
				case 1: return gameData.booster_token_inventory.unlimited_energy_60;
				case 5: return gameData.booster_token_inventory.token_coins_10;
				case 6: return gameData.booster_token_inventory.token_coins_20;
				case 7: return gameData.booster_token_inventory.token_coins_30;
				case 8: return gameData.booster_token_inventory.token_treasure_10;
				case 9: return gameData.booster_token_inventory.token_treasure_20;
				case 10: return gameData.booster_token_inventory.token_treasure_30;
				case 11: return gameData.booster_token_inventory.token_mastery_10;
				case 12: return gameData.booster_token_inventory.token_mastery_20;
				case 13: return gameData.booster_token_inventory.token_mastery_30;
				default: return 0;
			}
		}

		bool HasMaterial(int id, int amount)
		{
			return gameData.inventory.GetAmount(id) >= amount;
		}

		bool HasBoosterToken(int id, int amount)
		{
			return GetBoosterTokenAmount(id) >= amount;
		}

		public bool IsMaxedOutWithMaterial(int id)
		{
			MaterialsConfigEntry config = configService.Get<MaterialsConfig>().GetConfig(id);
			// The cap can be raised by the config's extension once its conditions are met; see
			// GetMaxForMaterial.
			int max = GetMaxForMaterial(config);

			return this.gameData.inventory.GetAmount(id) >= max;
		}

		public bool Pay(Price price, GameObject activeShopRoot, TrackingSource paymentDetailsTrackingSource,
			IsoItemConfig isoItemConfig = null)
		{
			// On failure, the popup or flow has already been started and nothing is subtracted.
			bool success = CheckPriceAndShowPopupIfNecessary(price, activeShopRoot, paymentDetailsTrackingSource, isoItemConfig);

			if (success) {
				UpdateResources(price.Resources, Operator.Subtract);
			}

			return success;
		}

		public void AddResources(params Resource[] resources)
		{
			UpdateResources(resources, Operator.Add);
		}

		void UpdateResources(IEnumerable<Resource> resources, Operator op)
		{
			foreach (Resource resource in resources) {
				UpdateResource(resource, op);
			}
		}

		void UpdateResource(Resource resource, Operator op)
		{
			// The Operator values act as signs, so an amount of 30 paid with Subtract becomes −30;
			// types other than the three below are skipped without any change.
			int amountToChange = resource.Amount * (int) op;

			switch (resource.Type) {
				case ResourceType.Currency:
					AddCurrency(resource.Id, amountToChange);
					break;
				case ResourceType.Material:
					AddMaterial(resource.Id, amountToChange);
					break;
				case ResourceType.BoosterToken:
					AddBoosterToken(resource.Id, amountToChange);
					break;
			}
		}

		void AddCurrency(int currencyId, int amount)
		{
			switch (currencyId) {
				case CurrencyId.CASH:
					gameData.cash += amount;
					CashChanged(gameData.cash, amount);
					break;
				case CurrencyId.COINS:
					gameData.coins += amount;
					CoinsChanged(gameData.coins, amount);
					break;
				case CurrencyId.BADGES:
					// Badges only grow here: a negative amount, such as a badge cost subtracted by
					// Pay, leaves them unchanged and raises no event.
					if (amount > 0)
					{
						gameData.badges += amount;
						BadgesChanged(gameData.badges, amount);
					}
					break;
				case CurrencyId.PRESTIGE:
					// Goes through the Prestige setter so that max_prestige is updated and
					// PrestigeChanged fires.
					Prestige += amount;
					break;
				case CurrencyId.ENERGY:
					this.energyManager.ModifyEnergyBy(amount);
					break;
				default:
					// An unknown currency is logged and skipped, while an unknown booster token
					// throws.
					log.Error("trying to pay with not existent currency id: " + currencyId);
					break;
			}
		}
		void AddMaterial(int id, int amount)
		{
			this.gameData.inventory.AddAmount(id, amount);

			if (id == TICKET_MATERIAL_ID) {
				// Tickets is read after the add, so the event carries the new total along with the
				// change.
				TicketsChanged(Tickets, amount);
			} else {
				this.MaterialsChanged(id, GetNumAvailableMaterials(id), amount);
			}
		}

		void AddBoosterToken(int boosterTokenId, int amount)
		{
			switch (boosterTokenId) {
				case 2: gameData.booster_token_inventory.unlimited_energy_5 += amount; break;
				case 3: gameData.booster_token_inventory.unlimited_energy_10 += amount; break;
				case 4: gameData.booster_token_inventory.unlimited_energy_15 += amount; break;
				case 1: gameData.booster_token_inventory.unlimited_energy_60 += amount; break;
				//Coins
				case 5: gameData.booster_token_inventory.token_coins_10 += amount; break;
				case 6: gameData.booster_token_inventory.token_coins_20 += amount; break;
				case 7: gameData.booster_token_inventory.token_coins_30 += amount; break;
				//Treasure
				case 8: gameData.booster_token_inventory.token_treasure_10 += amount; break;
				case 9: gameData.booster_token_inventory.token_treasure_20 += amount; break;
				case 10: gameData.booster_token_inventory.token_treasure_30 += amount; break;
				//Mastery
				case 11: gameData.booster_token_inventory.token_mastery_10 += amount; break;
				case 12: gameData.booster_token_inventory.token_mastery_20 += amount; break;
				case 13: gameData.booster_token_inventory.token_mastery_30 += amount; break;
				default: throw new Exception("Unknown Booster Token id '" + boosterTokenId + "'!");
			}
		}

		void HandlePaymentFailed(Price price, GameObject activeShopRoot, TrackingSource paymentDetailsTrackingSource,
			IsoItemConfig isoItemConfig)
		{
			// The query is lazy, so Any and First below each run it again over the price.
			IEnumerable<Resource> missingResources = GetMissingResources(price);

			// When cash or coins are short, the flow is given the first short cash or coins entry in
			// the price, with only the missing amount. Any other shortfall opens the payment error
			// scene.
			if (missingResources.Any(r => r.IsOfId(CurrencyId.CASH, CurrencyId.COINS)))
			{
				Resource resourceToCompare = missingResources.First(r => r.IsOfId(CurrencyId.CASH, CurrencyId.COINS));

				// Only the gap is passed on; a price of 100 coins with 70 held sends a coins
				// resource of 30 to the flow.
				int missingResourceAmount = resourceToCompare.Amount - GetNumAvailableResources(resourceToCompare);
				Resource missingResource =
					new Resource(resourceToCompare.Type, resourceToCompare.Id, missingResourceAmount);

				outOfCurrencyFlow.Trigger(
					missingResource,
					paymentDetailsTrackingSource,
					activeShopRoot, isoItemConfig);
			}
			else
			{
				// For any other shortfall, the error scene gets the whole price, not just the
				// missing parts.
				sceneManager.LoadScene<PaymentErrorRoot>(true, (root) => { root.Show(price); }, true);
			}
		}

		IEnumerable<Resource> GetMissingResources(Price price)
		{
			return price.Resources.Where(r => GetNumAvailableResources(r) < r.Amount);
		}

		public int GetMaxForMaterial(MaterialsConfigEntry config)
		{
			var max = config.max;

			// The extension's max replaces the base max only when an extension exists and every
			// condition set in it holds.
			if (config.extension != null && MeetsConditions(config.extension.conditions))
			{
				max = config.extension.max;
			}

			return max;
		}

		bool MeetsConditions(MaterialConfigExtensionConditions conditions)
		{
			// A condition value of 0 or less means that condition is not checked.
			if (conditions.badges > 0 &&
				gameStateService.GameData.badges < conditions.badges)
			{
				return false;
			}

			if (conditions.iso_item_unlocked > 0 &&
				!isoItemManager.HasItem(conditions.iso_item_unlocked))
			{
				return false;
			}

			return true;
		}

		#endregion

		/// <summary>
		/// Used as a multiplier in UpdateResource, which is why the values are −1 and 1.
		/// </summary>
		enum Operator : int
		{
			Subtract = -1,
			Add = 1
		}
	}
}
