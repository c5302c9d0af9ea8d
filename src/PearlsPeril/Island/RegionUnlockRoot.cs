/*
 * Popup that lists what unlocking one map region needs, lets the player buy missing material with
 * cash, and unlocks the region once it is paid for. Show fills the requirement panels for the
 * chosen region and opens the popup, and each successful purchase calls Show again to refresh the
 * counts. The region field is set by Show and read by every handler, so Show must run before any
 * button is used. Closing, the back button and playing all hide the popup or leave it, and all of
 * them deselect the current iso item.
 */
using System;
using Alsanor.MinMVC;
using PearlsPeril.GameState;
using PearlsPeril.Island.IsoItems;
using PearlsPeril.Island.Regions;
using PearlsPeril.SceneBrowser;
using PearlsPeril.Shared;
using PearlsPeril.Tracking;
using UnityEngine;
using UnityEngine.UI;

namespace PearlsPeril.Island
{
    public class RegionUnlockRoot : ABaseSceneRoot
    {
        private IntVector2 region;
        private int cashPrice;

        [Inject] public IContext context;

        [Inject] public IRegionManager regionManager;
        [Inject] public IResourceManager resourceManager;
        [Inject] public TrackingService trackingService;

        [SerializeField] private CanvasGroup canvasGroup;
        [SerializeField] private PanelMaterial[] requirements;
        [SerializeField] private Button background;
        [SerializeField] private Button buttonClose;
        [SerializeField] private Button buttonUpgrade;

        private void Start()
        {
            // The popup starts hidden, and only Show makes it visible.
            gameObject.SetActive(false);
            buttonClose.onClick.AddListener(Close);
            background.onClick.AddListener(Close);
            buttonUpgrade.onClick.AddListener(HandleButtonUpgrade);

            foreach (PanelMaterial panelMaterial in requirements)
            {
                panelMaterial.ResourceBought += HandleResourceBought;
                panelMaterial.PlayButtonClicked += HandleButtonPlay;
            }
        }

        private void HandleResourceBought(Resource resource)
        {
            bool successfulPurchase = true;

            // buy missing material
            if (resource.Type == ResourceType.Material)
            {
                // Only material requirements are bought here. For other types successfulPurchase
                // stays true and the panel is simply refreshed. When buying fails, nothing is
                // refreshed.
                if (resourceManager.BuyMissingMaterial(resource, gameObject, TrackingSource.FROM_REGION_UNLOCK))
                {
                    // material was not enough
                    trackingService.TrackPurchaseRegionMaterial(region, resource, cashPrice);
                    context.Get<UpdateRegions>().Execute();
                }
                else
                {
                    // not enough cash to buy missing material
                    successfulPurchase = false;
                }
            }

            // if the purchase went well, refresh the data
            if (successfulPurchase)
            {
                Show(region);
            }
        }

        private void HandleButtonUpgrade()
        {
            // track: user starts the popup-flow "upgrade region to X"
            trackingService.TrackPurchaseRegionUnlock(region);

            // pay the cost
            if (resourceManager.Pay(regionManager.RegionsConfig.GetPrice(region), gameObject, TrackingSource.FROM_REGION_UNLOCK))
            {
                // success: unlock region
                context.Get<UnlockRegion>().Execute(region);
                // If the payment fails, the popup stays open.
                gameObject.SetActive(false);
            }
        }

        private void HandleButtonPlay(Resource resource)
        {
            // Blocks further clicks while the scene browser loads.
            canvasGroup.interactable = false;
            DeselectItem();
            sceneManager.LoadScene<SceneBrowserRoot>(false);
        }

        private void Close()
        {
            gameObject.SetActive(false);
            DeselectItem();
        }

        private void DeselectItem()
        {
            context.Get<DeselectCurrentSelectedIsoItem>().Execute();
        }

        //
        // public methods
        //
        public void Show(IntVector2 region)
        {
            this.region = region;

            Price unlockPrice = regionManager.GetUnlockPrice(region);
            int cashToBuyMissingMaterial = 0;

            // for each requirement
            for(int i = 0; i < requirements.Length; ++i)
            {
                // Assumes the unlock price lists at least as many resources as there are
                // requirement panels, in matching order.
                int available = resourceManager.GetNumAvailableResources(unlockPrice.Resources[i]);

                // calc cash price when it is a material
                if (unlockPrice.Resources[i].Type == ResourceType.Material)
                    cashToBuyMissingMaterial = resourceManager.CalcCashToBuyMissingMaterial(unlockPrice.Resources[i]);

                requirements[i].Show(unlockPrice.Resources[i], available, cashToBuyMissingMaterial);
            }
            // With several materials, cashPrice keeps only the amount of the last one. This is the
            // value reported when a material is bought.
            cashPrice = cashToBuyMissingMaterial;

            // button is only interactable when the region can be unlocked
            buttonUpgrade.interactable = regionManager.CanUnlockRegion(region);

            gameObject.SetActive(true);
        }

        protected override void OnEnable()
        {
            onBackButtonSignal.AddListener(HandleBackButton);
            base.OnEnable();
        }

        protected override void OnDisable()
        {
            onBackButtonSignal.RemoveListener(HandleBackButton);
            base.OnDisable();
        }

        private void HandleBackButton()
        {
            Close();
        }
    }
}
