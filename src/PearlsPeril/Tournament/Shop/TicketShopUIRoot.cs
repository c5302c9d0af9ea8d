/*
 * Ticket shop panel. Awake fills in the ask-for-ticket card. Start builds one item model per pack
 * in TournamentService.TicketPacks, shows them, and then listens for product clicks. A click buys
 * through BuyTicketWithPackId. On success, it loads the purchase success popup with the pack's
 * image and amount, then closes the panel. On failure, it sets the panel's game object active
 * again. The click listener is removed in OnDestroy before the base teardown.
 */
using System.Linq;
using PearlsPeril.Config;
using PearlsPeril.Island;
using PearlsPeril.Localization;
using PearlsPeril.Shop;
using PearlsPeril.Tournament.Service;
using PearlsPeril.Tracking;
using UnityEngine;
using Alsanor.MinMVC;
using Alsanor.UguiExtensions.SpriteLibrary;

namespace PearlsPeril.Tournament.Shop
{
    public class TicketShopUIRoot : AShopPanel
    {
        [SerializeField]
        AskForTicketShopCard askForTicketShopCard;
        [SerializeField]
        NamedSpriteLibrary cardImageSpriteLibrary;
        [SerializeField]
        TicketShopContentView shopContentView;
        [Inject]
        public ILocalizationService localizationService;
        [Inject]
        public TournamentService tournamentService;

        protected override void Awake()
        {
            base.Awake();
            InitializeAskForTicketShopCard();
        }

        protected override void Start()
        {
            base.Start();
            // The list finds its card in its own Awake, which need not have run before this panel's.
            InitializeBuyTicketShopCards();
            shopContentView.productClickedSignal.AddListener(HandleBuyProduct);
        }

        protected override void OnDestroy()
        {
            shopContentView.productClickedSignal.RemoveListener(HandleBuyProduct);
            base.OnDestroy();
        }

        void InitializeAskForTicketShopCard()
        {
            askForTicketShopCard.Initialize(localizationService);
        }

        private void InitializeBuyTicketShopCards()
        {
            var itemModels = tournamentService.TicketPacks.Select(CreateTicketPackDisplayModel);
            shopContentView.Show(itemModels);
        }

        /// <summary>
        /// The card image is looked up by name, so the sprite library needs a
        /// "ticket_pack_&lt;id&gt;" entry for every pack; pack "2" reads "ticket_pack_2". Amount
        /// and price are formatted through the localization service.
        /// </summary>
        TicketShopItemViewModel CreateTicketPackDisplayModel(PackConfigEntry pack)
        {
            var displayModel = new TicketShopItemViewModel
            {
                config = pack,
                productImage = cardImageSpriteLibrary[$"ticket_pack_{pack.id}"],
                amountText = $"+ {localizationService.FormatNumber(pack.amount)} {localizationService.GetTextForResource(GameState.ResourceType.Material, 25)}",
                priceText = localizationService.FormatNumber(pack.costs)
            };

            return displayModel;
        }


        void HandleBuyProduct(string ticketPackId)
        {
            var result = tournamentService.BuyTicketWithPackId(ticketPackId, gameObject);
            if (result)
            {
                // The pack is looked up again from the cached TicketPacks list to get its image
                // and amount for the success popup.
                var ticketPack = tournamentService.TicketPacks.Find(pack => pack.id == ticketPackId);
                var productImage = cardImageSpriteLibrary[$"ticket_pack_{ticketPack.id}"];

                sceneManager.LoadSceneAndAwaitInitialization<PurchaseSuccessUIRoot>()
                    .OnComplete += rootWoo =>
                    {
                        rootWoo.ReturnValue.Show(productImage, ticketPack.amount.ToString());
                        // The panel closes only after the success popup has been shown, from
                        // inside the load callback.
                        CloseView();
                    };
            }
            else
            {
                gameObject.SetActive(true);
            }
        }
    }
}
