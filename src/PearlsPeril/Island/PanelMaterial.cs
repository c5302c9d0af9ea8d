/*
 * Displays one material row in a cost list. Show records a required resource and the player's
 * stock, then switches between a check mark with the required amount and a counter with a cash
 * price and buy buttons. For non-currency resources the buy button raises ResourceBought directly.
 * For currency it runs the out-of-currency flow as a coroutine and raises ResourceBought when that
 * completes. The panel performs no purchase itself, and listeners decide what buying means.
 */
using System;
using System.Collections;
using PearlsPeril.GameState;
using PearlsPeril.Localization;
using PearlsPeril.Shared;
using PearlsPeril.Shop;
using PearlsPeril.Tracking;
using UnityEngine;
using UnityEngine.UI;
using Alsanor.Coroutines;
using Alsanor.MinMVC;
using Alsanor.UguiExtensions.SpriteLibrary;
using Alsanor.UnityFramework;
using TMPro;
using Shared.Scripts.UI;

namespace PearlsPeril.Island
{
	public class PanelMaterial : ContextBehaviour
	{
		/// <summary>
		/// Example: material id 7 looks up the sprite named Material-7.
		/// </summary>
		private const string MATERIAL_SPRITE_NAME_FORMAT = "Material-{0}";
		private const string LABEL_COUNTER_FORMAT = "{0} / {1}";

		[Inject]
		public OutOfCurrencyFlow outOfCurrencyFlow;
		[Inject]
		public ILocalizationService localizationService;
		[Inject]
		public ISceneManager sceneManager;
		[Inject]
		public IWooroutineRunner wooroutineRunner;

		[SerializeField] private SpriteLibrary materialSprites = null;
		[SerializeField] private Image image = null;
		[SerializeField] private TMP_Text labelCounter = null;
		[SerializeField] private TMP_Text labelCash = null;
		[SerializeField] private TMP_Text labelTitle = null;
		[SerializeField] private Button buttonBuy = null;
		[SerializeField] private Button buttonPlay = null;
		[SerializeField] private GameObject[] priceInfo = null;
		[SerializeField] private GameObject checkMark = null;
		[SerializeField] private GameObject panelButtons = null;

		private Resource resource;
		private int numAvailable;
		private int missingAmount;

		private RegionUnlockRoot regionUnlockRoot;

		public int MissingAmountOfMaterial
		{
			get => missingAmount;
			// Negative differences clamp to 0, so a surplus counts as nothing missing; 5 required
			// and 8 available gives 0.
			private set => missingAmount = value >= 0 ? value : 0;
		}

		/// <summary>
		/// Empty default handlers let the events be invoked without a null check.
		/// </summary>
		public event Action<Resource> ResourceBought = (Resource a) => {};
		public event Action<Resource> PlayButtonClicked = (Resource a) => {};

		private void Awake()
		{
			Context.Inject(this);
		}

		private void Start()
		{
			if (buttonBuy)
			{
				buttonBuy.onClick.AddListener(HandleButtonBuy);
			}

			if (buttonPlay)
			{
				buttonPlay.onClick.AddListener(HandleButtonPlay);
			}

			// This object is passed to the out-of-currency flow when currency is bought.
			regionUnlockRoot = sceneManager.Get<RegionUnlockRoot>();
		}

		public void Show(Resource resource, int numAvailable, int cash)
		{
			this.numAvailable = numAvailable;
			this.resource = resource;
			MissingAmountOfMaterial = resource.Amount - numAvailable;

			// Example: 4 required and 6 available shows the check mark and 4, while 4 required and
			// 1 available shows 1 / 4 with the cash price.
			if (resource.Amount <= numAvailable)
			{
				ActivateCheckMark(true);
				labelCounter.text = resource.Amount.ToString();
			}
			else
			{
				ActivateCheckMark(false);
				if (labelCash)
				{
					labelCash.text = cash.ToString();
				}
				labelCounter.text = string.Format(LABEL_COUNTER_FORMAT, numAvailable, resource.Amount);
			}

			// Title text is set here only when the label has no PPTextLocalizer component.
			bool hasTextLocalizer = labelTitle.GetComponent<PPTextLocalizer>() != null;
			if (!hasTextLocalizer)
			{
				labelTitle.text = localizationService.GetText(resource.LocalizedNameKey);
			}
			SetSprite(resource.Id);
		}

		private void ActivateCheckMark(bool state)
		{
			foreach (GameObject go in priceInfo)
			{
				// Price info and buttons are shown exactly when the check mark is hidden, and an
				// unassigned panelButtons is skipped.
				go.SetActive(!state);
			}

			if (panelButtons)
			{
				panelButtons.SetActive(!state);
			}

			checkMark.SetActive(state);
		}

		private void SetSprite(int materialId)
		{
			// With no image assigned, the sprite step is skipped.
			if (!image)
			{
				return;
			}

			string name = string.Format(MATERIAL_SPRITE_NAME_FORMAT, materialId);
			image.SetSprite(materialSprites[name]);
		}

		private void HandleButtonPlay()
		{
			PlayButtonClicked(resource);
		}

		private void HandleButtonBuy()
		{
			if (resource.Type == ResourceType.Currency)
			{
				ShowCurrencyShopPopUp();
			}
			else
			{
				NotifyResourceBought();
			}
		}

		private void ShowCurrencyShopPopUp()
		{
			// NotifyResourceBought is passed as the completion callback, so listeners are notified
			// after the flow routine ends.
			wooroutineRunner.StartCoroutine(ShowCurrencyShopPopUpRoutine(), NotifyResourceBought);
		}

		private IEnumerator ShowCurrencyShopPopUpRoutine()
		{
			// The flow is asked only for the shortfall; 10 required and 4 available requests 6.
			Resource missingResource = new Resource(resource.Type, resource.Id, resource.Amount - numAvailable);
			yield return outOfCurrencyFlow.Trigger(missingResource, TrackingSource.FROM_UPGRADE, regionUnlockRoot.gameObject);
		}

		private void NotifyResourceBought()
		{
			ResourceBought(resource);
		}
	}
}
