/*
 * Drives the island shop panel: which category opens, whether the panel can be closed and what
 * happens once an item is chosen for placement. Show picks a category, activates the panel and
 * starts ShowRoutine. That routine sets up the seasonal tab and waits for ShopContentView to fill
 * its table before contentLoadedSignal is dispatched. While item 25 is not owned, the shop opens
 * on buildings, the close button is hidden and the back button opens the quit popup instead.
 * Buying goes through the resource manager's price check and then hands the config to the iso item
 * preview mode.
 */
#region

using System.Collections;
using System.Collections.Generic;
using System.Linq;
using PearlsPeril.GameState;
using PearlsPeril.Island.IsoItems;
using PearlsPeril.Shared;
using PearlsPeril.Tracking;
using UnityEngine;
using UnityEngine.UI;
using Alsanor.Core.Utilities;
using Alsanor.MinMVC;
using Alsanor.Signals;

#endregion

namespace PearlsPeril.Island
{
    public class IslandShopRoot : AShopPanel
    {
        [SerializeField] private Image imageSeasonalIcon;
        [SerializeField] private ShopContentView contentView;
        [SerializeField] private Button buttonClose;
        [SerializeField] private ContentSizeFitter itemsContentSizeFitter;

        [Inject] public IIsoItemManager isoItemManager;

        [Inject] public IResourceManager resourceManager;

        [Inject] public SessionService sessionService;

        [Inject] public ShopUnlockService shopUnlockService;

        /// <summary>
        /// Dispatched at the end of every ShowRoutine, after the chosen category's content has
        /// loaded.
        /// </summary>
        public AwaitSignal contentLoadedSignal = new AwaitSignal();

        /// <summary>
        /// True only until the first ShowRoutine completes.
        /// </summary>
        private bool isNewSession = true;

        public bool IsDirty { private get; set; }

        #region MonoBehaviour

        protected override void Awake()
        {
            base.Awake();

            // The content view stays hidden until Show activates it.
            contentView.gameObject.SetActive(false);
        }

        protected override void Start()
        {
            base.Start();

            buttonClose.onClick.AddListener(Deactivate);
        }

        #endregion

        #region public

        public void OnItemSelectedForPlacement(IsoItemConfig config)
        {
            var price = config.GetPrice();

            // When the check fails, the resource manager may show its own popup and the shop stays
            // open.
            var premit =
                resourceManager.CheckPriceAndShowPopupIfNecessary(price, gameObject, TrackingSource.FROM_ISO_SHOP,
                    config);
            if (!premit) return;
            // The shop is hidden before preview mode starts, so the placement preview is not
            // covered by the panel.
            Activate(false);

            Context.Create<EnterIsoItemPreviewMode>()
                .Execute(config, new PreviewIsoItemConfig(PreviewType.Shop));
        }

        public void Show(string category = null)
        {
            // Without item 25 the requested category is ignored and buildings are forced.
            if (!isoItemManager.HasItem(25))
            {
                category = "buildings";
            }
            else
            {
                if (category == null)
                    category = GetShopCategoryToDisplay();
            }


            // Clears the category request stored on the session.
            sessionService.openShopWithCategory = null;
            // The panel is activated before StartCoroutine, because Unity cannot start a coroutine
            // on an inactive GameObject.
            Activate(true);
            contentView.gameObject.SetActive(true);
            StartCoroutine(ShowRoutine(category));
        }

        /// <summary>
        /// Picks the category of newly unlocked items in a fixed priority: buildings, then
        /// decorations, then plants, then featured. It returns null when there are no new ids or
        /// none of them match.
        /// </summary>
        private string GetShopCategoryToDisplay()
        {
            string category = null;
            if (!shopUnlockService.newIds.IsNullOrEmptyCollection())
            {
                var ids = shopUnlockService.newIds.Select(id => id.ToString());
                var cats = isoItemManager.GetShopCategoriesFromItems(ids);
                if (cats.Contains("buildings"))
                    category = "buildings";
                else if (cats.Contains("decorations"))
                    category = "decorations";
                else if (cats.Contains("plants"))
                    category = "plants";
                else if (cats.Contains("featured"))
                    category = "seasonal";
            }

            return category;
        }

        #endregion

        #region private

        private void Activate(bool state)
        {
            gameObject.SetActive(state);
        }

        private void Deactivate()
        {
            Activate(false);
        }

        protected override void OnToggleFullscreen(bool isFullscreen)
        {
            contentView.UpdateTable();
        }

        protected override void OnEnable()
        {
            // The close button and back button behave as described for item 25, and the listener
            // is chosen on each enable.
            if (isoItemManager.HasItem(25))
            {
                buttonClose.gameObject.SetActive(true);
                onBackButtonSignal.AddListener(Deactivate);
            }
            else
            {
                buttonClose.gameObject.SetActive(false);
                onBackButtonSignal.AddListener(LoadQuitGamePopup);
            }

            // Listeners are added before the base OnEnable runs.
            base.OnEnable();
        }

        protected override void OnDisable()
        {
            // Removes every back button listener, so listeners do not pile up when the panel is
            // enabled again.
            onBackButtonSignal.RemoveAllListeners();
            base.OnDisable();
        }

        private void LoadQuitGamePopup()
        {
            sceneManager.LoadScene<QuitGameUIRoot>();
        }

        private IEnumerator ShowRoutine(string category = null)
        {
            if (IsDirty || (category == null && isNewSession))
            {
                IsDirty = false;
            }

            // Falls back to decorations when no building is unlocked and to buildings otherwise.
            category = category ?? GetCategory();

            SetupSeasonalButton();

            if (category != null)
                yield return StartCoroutine(ShowContentRoutine(category));
            
            isNewSession = false;

            contentLoadedSignal.Dispatch();
        }

        private IEnumerator ShowContentRoutine(string category)
        {
            // The size fitter and the toggles are switched off while the table reloads, so no
            // other category can be started in the middle of loading.
            itemsContentSizeFitter.enabled = false;
            ActivateToggles(false);
            var toggle = GetToggleForCategory(category);
            toggle.isOn = true;
            // Waits for the content view's coroutine, which ends once the table has reloaded and
            // snapped.
            yield return contentView.Show(category);
            ActivateToggles(true);
            itemsContentSizeFitter.enabled = true;
        }

        private void ActivateToggles(bool state)
        {
            // The toggle that is on stays non-interactable, so clicking the current tab again does
            // nothing in HandleToggleClicked.
            foreach (var toggle in toggles) toggle.interactable = state && !toggle.isOn;
        }

        private string GetCategory()
        {
            return !HasUnlockedBuilding() ? "decorations" : "buildings";
        }

        private void SetupSeasonalButton()
        {
            // The seasonal tab is shown only when at least one featured item exists.
            var hasSeasonalItems = contentView.GetItemsToShow("seasonal").Length > 0;
            var seasonalToggle = GetToggleForCategory("seasonal");
            seasonalToggle.gameObject.SetActive(hasSeasonalItems);
            if (hasSeasonalItems)
            {
                var uiRoot = sceneManager.Get<IslandUIRoot>();
                var assets = uiRoot.islandUiLoader.seasonalItemsUIAssets;
                // The icon is set only when the seasonal UI assets have been loaded.
                if (assets != null)
                    imageSeasonalIcon.SetSprite(assets.icon);
            }
        }

        protected override void HandleToggleClicked(Toggle toggle)
        {
            if (toggle.isOn && toggle.interactable)
            {
                // Toggle names map to category names, for example "Button - Plants" becomes
                // "plants".
                var category = toggle.name.Replace("Button - ", string.Empty).ToLower();
                StartCoroutine(ShowContentRoutine(category));
            }
        }

        private Toggle GetToggleForCategory(string category)
        {
            // First throws an InvalidOperationException when no toggle matches the category, so
            // every category used here needs a toggle with a matching name.
            return toggles.First(t => t.name.Replace("Button - ", string.Empty).ToLower() == category.ToLower());
        }

        private bool HasUnlockedBuilding()
        {
            return isoItemManager.GetUnlockedBuildingAmount() > 0;
        }

        #endregion
    }
}
