/*
 * Carries out an energy shop purchase for a card model. CanPurchase charges a card's cost through
 * the resource manager and reports the result of that payment. Purchase then starts the backend
 * request as a coroutine and, without waiting for it, grants the rewards locally and opens the
 * success scene. The backend result only decides whether the session is marked as having bought a
 * targeted offer, and the shop's card provider reads that flag to fall back to the standard offer.
 * TrackPurchase is separate, and neither of the other two methods calls it.
 */
using UnityEngine;
using Alsanor.Coroutines;
using Alsanor.MinMVC;
using PearlsPeril.GameState;
using Alsanor.UnityFramework;
using PearlsPeril.Shop;
using PearlsPeril.Backend;
using PearlsPeril.Shared;
using PearlsPeril.Tracking;
using System.Collections;
using PearlsPeril.Config;
using PearlsPeril.Localization;
using Alsanor.Signals;

namespace PearlsPeril.EnergyShop
{
    /// <summary>
    /// Responsible for executing an authorized expenditure of resources, based on a given IEnergyCardModel.
    /// </summary>
    public class EnergyPurchaseExecutioner
    {
        [Inject]
        public IResourceManager resourceManager;

        [Inject]
        public IGeneralBackendService backendService;

        [Inject]
        public IEnergyPurchaseTracking energyPurchaseTrackingService;

        [Inject]
        public ISessionService sessionService;

        [Inject]
        public IWooroutineRunner wooroutineRunner;

        [Inject]
        public ISceneManager sceneManager;

        [Inject]
        public ILocalizationService localizationService;

        /// <summary>
        /// Passed to the resource manager as the context object for each payment.
        /// </summary>
        private readonly GameObject gameObject;

        public EnergyPurchaseExecutioner(IContext context, GameObject gameObject)
        {
            this.gameObject = gameObject;

            // Fills the [Inject] fields from the context, so they stay null until this line runs.
            context.Inject(this);
        }

        public bool CanPurchase(IEnergyCardModel cardModel)
        {
            if (!cardModel.IsPurchaseable)
            {
                return false;
            }

            // Free cards return true here without paying. For a paid card the result is whatever
            // Pay returns.
            if (cardModel.Cost == Valuta.none)
            {
                return true;
            }

            Resource resource = cardModel.Cost.AsResource;

            return resourceManager.Pay(new Price(resource), gameObject, TrackingSource.FROM_ENERGY_SHOP);
        }

        public void Purchase(IEnergyCardModel cardModel)
        {
            // Cards that cannot be bought send no backend request and grant nothing.
            if (!cardModel.IsPurchaseable)
            {
                return;
            }

            wooroutineRunner.StartCoroutine(ExecutePurchaseRoutine(cardModel));

            // The unlimited card's id is the booster token it buys.
            if (cardModel.ProductCardType == EnergyProductCardType.unlimited)
            {
                resourceManager.AddResources(Resource.BoosterToken(cardModel.UniqueProductIdentifier(), 1));
            }

            // Unlimited cards have a Reward of none, so they get only the booster token above and
            // no success scene.
            if (cardModel.Reward != Valuta.none)
            {
                resourceManager.AddResources(cardModel.Reward.AsResource);
                DisplaySuccessScene(cardModel);
            }
        }

        IEnumerator ExecutePurchaseRoutine(IEnergyCardModel model)
        {
            // Undefined cards never reach the backend. Yielding the request means the success
            // check below runs only after the backend has answered.
            if(model.ProductCardType == EnergyProductCardType.undefined)
            {
                yield break;
            }
            var request = backendService.PurchaseEnergy(model.ProductCardType, model.UniqueProductIdentifier());
            yield return request;

            if (model.TargettedOffer && request.ReturnValue.success)
            {
                DidPurchaseTargetedOffer();
            }
        }

        void DidPurchaseTargetedOffer()
        {
            sessionService.DidBuyTargetedOffer = true;
        }

        public void TrackPurchase(IEnergyCardModel model)
        {
            // The identifier joins the enum name and the product id; a regular card with id 3
            // gives "regular-3". A missing cost or reward is sent as null fields.
            string identifier = string.Format("{0}-{1}", model.ProductCardType, model.UniqueProductIdentifier());
            bool hasCost = model.Cost != Valuta.none;
            bool hasReward = model.Reward != Valuta.none;

            string costCurrency = hasCost ? model.Cost.currency : null;
            string costAmount = hasCost ? model.Cost.amount.ToString() : null;
            string rewardCurrency = hasReward ? model.Reward.currency : null;
            string rewardAmount = hasReward ? model.Reward.amount.ToString() : null;
            string kind = model.TargettedOffer ? "teo" : null;
            energyPurchaseTrackingService.TrackEnergyPurchase(identifier, costCurrency, rewardCurrency, rewardAmount, kind, costAmount);
        }

        void DisplaySuccessScene(IEnergyCardModel model)
        {
            Sprite productSprite = model.ProductCardSprite;
            string amountText = GetAmountText(model);

            sceneManager.LoadSceneAndAwaitInitialization<PurchaseSuccessUIRoot>().OnComplete += delegate (Wooroutine<PurchaseSuccessUIRoot> root)
            {
                // If the scene load produces no root, the Show call is skipped.
                if (root.ReturnValue != null)
                {
                    root.ReturnValue.Show(productSprite, amountText);
                }
            };
        }

        private string GetAmountText(IEnergyCardModel model)
        {
            string amount = localizationService.FormatNumber(model.Reward.amount);
            string text = localizationService.GetTextForResource(ResourceType.Currency, CurrencyId.ENERGY);
            return string.Format("+ {0} {1}", amount, text);
        }
    }
}
