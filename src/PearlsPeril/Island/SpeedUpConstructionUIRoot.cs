/*
 * Popup offering to finish an iso item's construction for a discounted cash price. Show stores the
 * item, fills the price labels, starts loading a preview of the next level and tracks the opening.
 * Buying runs SpeedUpIsoItemUpgrade, while closing first asks for confirmation in a reminder
 * popup. Both paths store in player prefs how often the offer has been refused and when it may
 * appear next.
 */
using System;
using System.Collections;
using Alsanor.Coroutines;
using Alsanor.MinMVC;
using PearlsPeril.GameState;
using PearlsPeril.GameStateServices;
using PearlsPeril.Island.IsoItems;
using PearlsPeril.Localization;
using PearlsPeril.Shared;
using PearlsPeril.Tracking;
using Shared.Scripts.UI;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace PearlsPeril.Island
{
    public class SpeedUpConstructionUIRoot : ABaseSceneRoot
    {
        [Inject] public TrackingService trackingService;
        [Inject] public ILocalizationService locaService;
        [Inject] public IIsoLoaderService isoLoaderService;
        [Inject] public IPlayerPrefsService playerPrefsService;
        [Inject] public IGameStateService gameStateService;
        [Inject] public IPPTime ppTime;

        /// <summary>
        /// Discount percentages: players marked as buyers get 20, all others get 33.
        /// </summary>
        private const float BUYER_BUILDING_SPEEDUP_DISCOUNT = 20f;
        private const float NOT_BUYER_BUILDING_SPEEDUP_DISCOUNT = 33f;

        [SerializeField] private TMP_Text labelDiscount;
        [SerializeField] private TMP_Text labelDiscountedPrice;
        [SerializeField] private TMP_Text labelPrice;
        [SerializeField] private Image imagePreviewAfter;
        [SerializeField] private Image firstFramePreviewAfter;
        [SerializeField] private Button buttonBuy;
        [SerializeField] private Button buttonClose;
        
        private int discountedPrice;

        private IsoItem item;

        private void Start()
        {
            buttonBuy.onClick.AddListener(HandleButtonBuy);
            buttonClose.onClick.AddListener(HandleButtonClose);
        }


        /// <summary>
        /// Must be called before the buy button is used, since HandleButtonBuy relies on the item
        /// and discountedPrice set here.
        /// </summary>
        public void Show(IsoItem item)
        {
            this.item = item;
            ShowRoutine();
            TrackSpeedupPopopOpened();
        }

        private void TrackSpeedupPopopOpened()
        {
            var trackedProperties = new System.Collections.Generic.Dictionary<string, object>();
            trackedProperties[TrackingParameters.ITEM_ID] = item.Config.id;
           
            trackingService.Track("ui_usage__show_ppp_start", trackedProperties);
        }

        /// <summary>
        /// Runs synchronously; only the loading of the previews is a coroutine.
        /// </summary>
        private void ShowRoutine()
        {
            bool isBuyer = gameStateService.GameData.IsBuyer;
            float discount = isBuyer ? BUYER_BUILDING_SPEEDUP_DISCOUNT : NOT_BUYER_BUILDING_SPEEDUP_DISCOUNT;

            int price = item.Config.complete_cost;
            
            // labels
            discountedPrice = item.Config.GetSpeedupPriceWithDiscount(discount);
            labelDiscountedPrice.text =
                locaService.GetText("button.buy_for", new LocaParam("amount", discountedPrice));
            // For example, a discount of 33 reads "-33%".
            labelDiscount.text = $"-{discount}%";
            // Shows the undiscounted complete_cost next to the discounted price on the button.
            labelPrice.text = locaService.GetText("popup.special_offer.total") + " " + price;

            // previews
            StartCoroutine(SetupPreviews(item));
        }

        private IEnumerator SetupPreviews(IsoItem item)
        {
            // Both previews stay hidden until their sprites have loaded.
            imagePreviewAfter.gameObject.SetActive(false);
            firstFramePreviewAfter.gameObject.SetActive(false);

            Wooroutine<SpritePair> nextSprites =
                isoLoaderService.GetPreviewSprites(item.Config, Math.Min(item.Level + 1, item.MaxLevel));
            yield return nextSprites;
            imagePreviewAfter.SetSpritePair(nextSprites.ReturnValue, firstFramePreviewAfter);
        }

        private void HandleButtonClose()
        {
           
            // Closing does not close the popup directly. It opens a notification popup and waits
            // for the player's answer.
            sceneManager.LoadScene<GenericNotificationPopupRoot>(
                true,
                root =>
                {
                    var parameters = new GenericNotificationPopupParameters(
                        locaService.GetText("popup.ios.ppp.energy.nagpopup.header"),
                        locaService.GetText("popup.ios.ppp.energy.nagpopup.body"),
                        locaService.GetText("popup.ios.ppp.energy.nagpopup.button1"),
                        locaService.GetText("popup.ios.ppp.energy.nagpopup.button2")
                    );

                    root.Show(parameters);
                    root.buttonClickedSignal.AddListener(HandleReminderClicked);
                });
        }

        private void HandleButtonBuy()
        {
            // Charges the discounted amount computed in ShowRoutine, not complete_cost.
            Price price = new Price(Resource.Cash(discountedPrice));
           
            ContextBehaviour.Context.Create<SpeedUpIsoItemUpgrade>().Execute(item, price, true);
            UpdatePersistedData(true);
           
            ClosePopup();
        }

        private void HandleReminderClicked(int buttonNumber)
        {
            // Only button 0 counts as a refusal and closes this popup; any other button leaves the
            // offer open.
            if (buttonNumber == 0)
            {
                UpdatePersistedData(false);
                ClosePopup();
            }
        }

        /// <summary>
        /// Sets when the offer may appear again. Accepting resets the refusal count and waits 2
        /// days. Refusals wait 5 days for the first and second, 7 days for the third and 10 days
        /// from the fourth on. For example, a stored count of 2 plus one refusal gives 3, so the
        /// next offer comes after 7 days.
        /// </summary>
        private void UpdatePersistedData(bool accepted)
        {
            int numTimesRefused = playerPrefsService.Data.speedUpOfferInfo.numTimesRefused;
            int days = 0;

            if (accepted)
            {
                numTimesRefused = 0;
                days = 2;
            }
            else
            {
                numTimesRefused += 1;
                if (numTimesRefused >= 4)
                {
                    days = 10;
                }
                else if (numTimesRefused == 3)
                {
                    days = 7;
                }
                else
                {
                    days = 5;
                }
            }

            playerPrefsService.Save(data =>
            {
                SpeedupOfferInfo info = data.speedUpOfferInfo;
                info.numTimesRefused = numTimesRefused;
                info.nextOfferTime = ppTime.UtcNow + new TimeSpan(days, 0, 0, 0);
            });
        }

        private void ClosePopup()
        {
            CloseView();
        }
    }
}
