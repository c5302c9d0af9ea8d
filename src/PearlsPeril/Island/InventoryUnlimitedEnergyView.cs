/*
 * Shows one unlimited energy token kind with its localized title, plus a sprite and count that
 * reflect how many are owned. The activate button is enabled only when at least one is available.
 * Show stores the id and refreshes the view. Activating hands the token to the booster token
 * service and refreshes once after its activation signal.
 */
using PearlsPeril.BoosterTokens;
using PearlsPeril.GameState;
using PearlsPeril.Localization;
using PearlsPeril.Shared;
using UnityEngine;
using UnityEngine.UI;
using MinMVC;
using TMPro;
using Alsanor.UguiExtensions.SpriteLibrary;

namespace PearlsPeril.Island
{
    public class InventoryUnlimitedEnergyView : ContextBehaviour
    {
        [Inject]
        public LocalizationService localizationService;
        [Inject] 
        public IBoosterTokenService boosterTokenService;
        [Inject]
        public ResourceManager resourceManager;

        [SerializeField]
        TextMeshProUGUI labelToken;
        [SerializeField]
        Image imageToken;
        [SerializeField]
        TextMeshProUGUI labelTokenAmount;
        [SerializeField]
        SpriteLibrary libTokenImages;
        [SerializeField]
        Button buttonActivate;

        int unlimitedEnergyId;

        void Awake()
        {
            // Show relies on the injected services, so it must only be called after this Awake has
            // run.
            Context.Inject(this);
            buttonActivate.onClick.AddListener(HandleActivateUE);
        }

        public void Show(int unlimitedEnergyId)
        {
            this.unlimitedEnergyId = unlimitedEnergyId;
            SetTokenType();
            SetState();
        }

        void SetState()
        {
            // The count drives sprite, label and button together, e.g. 0 gives the Unavailable
            // sprite, label 0 and a disabled button.
            var numUEs = resourceManager.GetNumAvailableResources( Resource.BoosterToken(unlimitedEnergyId, -1) );

            ViewState viewState = numUEs > 0 ? ViewState.Available : ViewState.Unavailable;
            SetTokenImage(viewState);
            SetTokenAmount(numUEs);
            SetButton(viewState == ViewState.Available);
        }

        void SetButton(bool enabled)
        {
            buttonActivate.interactable = enabled;
        }

        void SetTokenType()
        {
            string locaKeyToken = string.Empty;
            // UE_60 uses a different localization key family than the three short kinds.
            switch (unlimitedEnergyId)
            {
                case UnlimitedEnergyId.UE_5:
                    locaKeyToken = "popup.unlimitedenergy.family_special_5mins";
                break;
                case UnlimitedEnergyId.UE_10:
                    locaKeyToken = "popup.unlimitedenergy.family_special_10mins";
                break;
                case UnlimitedEnergyId.UE_15:
                    locaKeyToken = "popup.unlimitedenergy.family_special_15mins";
                break;
                case UnlimitedEnergyId.UE_60:
                    locaKeyToken = "popup.teo.unlimitedenergy.subtitle";
                break;
            }

            labelToken.text = localizationService.GetText(locaKeyToken);
        }

        void SetTokenImage(ViewState state)
        {
            // Sprite names join the item name and the state's enum name, e.g. UE_5 while Available
            // looks up "unlimited_energy_5-Available"; an unknown id throws in IdToName.
            string tokenName = string.Format("{0}-{1}", UnlimitedEnergyId.IdToName(unlimitedEnergyId), state);
            imageToken.SetSprite(libTokenImages[tokenName]);
        }

        void SetTokenAmount(int amount)
        {
            labelTokenAmount.text = amount.ToString();
        }

        /// <summary>
        /// Activates the token through the booster token service. The view is refreshed from the
        /// new count once the backend has confirmed the activation.
        /// </summary>
        void HandleActivateUE()
        {
            // Registered before ActivateToken so a signal dispatched during the call is not
            // missed; AddListenerOnce limits the refresh to the next activation only.
            boosterTokenService.OnBoosterTokenActivatedSignal.AddListenerOnce(SetState);
            boosterTokenService.ActivateToken(Resource.BoosterToken(unlimitedEnergyId, 1));
        }
    }
}
