/*
 * Keeps three labels (coins, cash and energy) in step with the resource and energy managers. Setup
 * must be called for the panel to work: it injects dependencies, draws the current values and then
 * subscribes to change events. OnDestroy unsubscribes from those events.
 */
using PearlsPeril.GameState;
using TMPro;
using UnityEngine.UI;
using Alsanor.MinMVC;
using PearlsPeril.Shared;

namespace PearlsPeril
{
	/// <summary>
	/// Coins, cash and energy shown at the top of the scene browser and the score screen, kept up
	/// to date while the panel lives.
	/// </summary>
	public class ResourceHUDPanel : ContextBehaviour
	{
		/// <summary>
		/// "N0" prints whole numbers with the culture's group separators, for example 12345 becomes
		/// "12,345" in an English culture.
		/// </summary>
		private const string FORMAT = "N0";

		public Image DefaultEnergyImage;

		[UnityEngine.SerializeField] private TMP_Text labelCoins;
		[UnityEngine.SerializeField] private TMP_Text labelCash;
		[UnityEngine.SerializeField] private TMP_Text labelEnergy;

		[Inject] public IResourceManager resourceManager;
		[Inject] public EnergyManager energyManager;

		public void Setup()
		{
			Context.Inject(this);

			// The current values are drawn once with a delta of 0, so the labels are correct
			// before any change event arrives.
			HandleCoinsChanged(resourceManager.Coins, 0);
			HandleCashChanged(resourceManager.Cash, 0);
			HandleEnergyChanged(energyManager.CurrentEnergy, 0);

			resourceManager.CoinsChanged += HandleCoinsChanged;
			resourceManager.CashChanged += HandleCashChanged;
			energyManager.Changed += HandleEnergyChanged;
		}

		private void OnDestroy()
		{
			// resourceManager stays null when Setup was never called, so there are no
			// subscriptions to remove.
			if (resourceManager != null)
			{
				resourceManager.CoinsChanged -= HandleCoinsChanged;
				resourceManager.CashChanged -= HandleCashChanged;
				energyManager.Changed -= HandleEnergyChanged;
			}
		}

		private void HandleCoinsChanged(int newValue, int delta)
		{
			labelCoins.text = newValue.ToString(FORMAT);
		}

		private void HandleCashChanged(int newValue, int delta)
		{
			labelCash.text = newValue.ToString(FORMAT);
		}

		private void HandleEnergyChanged(int newValue, int delta)
		{
			labelEnergy.text = newValue.ToString(FORMAT);
		}
	}
}
