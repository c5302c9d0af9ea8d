/*
 * Popup announcing the current season of limited iso items. It shows the season name, a days-left
 * line, a teaser image and a button that leads to the island shop's seasonal section. Start fills
 * everything from IsoConfig and then records the current time as the last time the popup was
 * shown.
 */
using Alsanor.MinMVC;
using PearlsPeril.Config;
using PearlsPeril.GameState;
using PearlsPeril.Localization;
using PearlsPeril.Shared;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace PearlsPeril.Island
{
    public class SeasonalItemsUIRoot : ABaseSceneRoot
    {
        [Inject] public ILocalizationService locaService;

        [Inject] public IPlayerPrefsService prefsService;
        [Inject] public IConfigService configService;
        [Inject] public IPPTime ppTime;

        [SerializeField] private TMP_Text labelSeasonName;
        [SerializeField] private TMP_Text labelDaysLeft;
        [SerializeField] private Image seasonImage;
        [SerializeField] private Button shopButton;
        [SerializeField] private CanvasGroup canvasGroup;

        private IsoConfig isoConfig;

        protected override void Awake()
        {
            // The popup stays invisible until Start has filled the labels and the image, so the
            // empty layout never appears.
            canvasGroup.alpha = 0f;
            base.Awake();
        }

        void Start()
        {
            // Must be loaded before SetSubHeader runs, because SetSubHeader reads the season end
            // date from it.
            isoConfig = configService.Get<IsoConfig>();
            SetSubHeader();
            SetSeason();
            SetTeaserImage();
            SetupShopButton();
            UpdateInfo();
            canvasGroup.alpha = 1f;
        }

        private void SetSeason()
        {
            labelSeasonName.text = locaService.GetText("iso.items.season_current");
        }

        private void SetSubHeader()
        {
            string key = "popup.iso.season.limited_offer";
            // Remaining time plus one, truncated. With 1.5 days left the result is 2, with 0.4
            // days it is 1, and with 5 days it is 6. If the end date passed less than a day ago,
            // the result is 0.
            int daysLeft = (int)((DateTimeExtensions.FromUnixTimeStamp(isoConfig.seasonal_items_end_date) -
                                  ppTime.UtcNow).TotalDays + 1);

            // A value of 1 uses the singular text, 0 to 3 use the plural countdown, and anything
            // above 3 uses the generic limited-offer text. The days parameter is passed in every
            // case.
            if (daysLeft == 1)
            {
                key = "popup.iso.season.daysleft_singular";
            }
            else if (daysLeft <= 3)
            {
                key = "popup.iso.season.daysleft";
            }

            labelDaysLeft.text = locaService.GetText(key, new LocaParam("days", daysLeft));
        }

        private void SetTeaserImage()
        {
            // Relies on IslandUIRoot being loaded, since the teaser sprite comes from its loader.
            var islandUiRoot = this.sceneManager.Get<IslandUIRoot>();
            SeasonalItemsUIAssets assets = islandUiRoot.islandUiLoader.seasonalItemsUIAssets;

            seasonImage.SetSprite(assets.teaser);
        }

        private void SetupShopButton()
        {
            shopButton.onClick.AddListener(HandleShopButtonClicked);
        }

        private void HandleShopButtonClicked()
        {
            // Waits until the shop scene is initialized before selecting its "seasonal" section,
            // and only then closes this popup.
            sceneManager.LoadSceneAndAwaitInitialization<IslandShopRoot>(true).OnComplete += root =>
            {
                root.ReturnValue.Show("seasonal");
                ClosePopup();
            };
        }

        private void UpdateInfo()
        {
            prefsService.Save(data =>
            {
                SeasonalItemsInfo info = data.seasonalItemsInfo;
                info.lastShownDate = ppTime.UtcNow;
            });
        }

        protected override void OnEnable()
        {
            onBackButtonSignal.AddListener(ClosePopup);
            base.OnEnable();
        }

        protected override void OnDisable()
        {
            onBackButtonSignal.RemoveListener(ClosePopup);
            base.OnDisable();
        }

        private void ClosePopup()
        {
            CloseView();
        }
    }
}
