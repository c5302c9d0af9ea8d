/*
 * Shop card that asks friends for a ticket. It shows a fixed "+1" of the ticket resource and, when
 * clicked, opens the notifications inbox popup in ask-ticket mode. The click listener added in
 * Awake is removed in OnDestroy.
 */
using PearlsPeril.Localization;
using PearlsPeril.MultiFriendSelector;
using PearlsPeril.Shared;
using static PearlsPeril.Shared.PPAdapters;
using UnityEngine;
using UnityEngine.UI;
using Alsanor.Coroutines;

namespace PearlsPeril.Tournament.Shop
{
    public class AskForTicketShopCard : MonoBehaviour
    {
        [SerializeField]
        TMPro.TextMeshProUGUI amountLabel;
        [SerializeField]
        Button askFriendsButton;

        private void Awake()
        {
            askFriendsButton.onClick.AddListener(HandleAskFriendsButtonClick);
        }

        private void OnDestroy()
        {
            askFriendsButton.onClick.RemoveListener(HandleAskFriendsButtonClick);
        }

        public void Initialize(ILocalizationService localizationService)
        {
            int numberOfGifts = 1;
            // Produces "+ 1 " followed by the localized name of material 25.
            amountLabel.text = $"+ {numberOfGifts} {localizationService.GetTextForResource(GameState.ResourceType.Material, 25)}";
        }

        void HandleAskFriendsButtonClick()
        {
            // Init is only called once the popup scene has loaded and finished initializing.
            SceneManager.LoadSceneAndAwaitInitialization<NotificationsInboxPopupRoot>()
                .OnComplete += rootWoo =>
            {
                rootWoo.ReturnValue.Init(FacebookRequestService.RequestType.ask_ticket);
            };
        }
    }
}
