/*
 * Pools energy shop card views per card type, using the views already placed under
 * scrollRectContent as templates. Init injects dependencies, registers one template per
 * EnergyProductCardType and returns every active card to the pool. GetShopCardForType then hands
 * out a pooled card or a fresh clone and records it as active, until the next HideTargetViews
 * deactivates those cards and pools them again. Subclasses decide which card models GetCards
 * returns, and the class also looks up product sprites by name in its sprite library.
 */
using System;
using System.Collections.Generic;
using PearlsPeril.Shared;
using UnityEngine;
using UnityEngine.UI;
using Alsanor.Services.ErrorAnalytics;
using Alsanor.UguiExtensions.SpriteLibrary;

namespace PearlsPeril.EnergyShop
{
    public abstract class AEnergyShopContentRenderStrategy : ContextBehaviour, IEnergyShopProductImageProvider
    {
        [SerializeField]
        public RectTransform scrollRectContent;

        [SerializeField]
        SpriteLibrary energySpriteLibrary;

        /// <summary>
        /// Null until the first Init and kept afterwards, so later Init calls skip registration and
        /// only hide the active cards.
        /// </summary>
        private Dictionary<EnergyProductCardType, AEnergyCardView> cardTypeToViewTemplate;

        public abstract IEnergyCardModel[] GetCards ();

        /// <summary>
        /// Each list starts with the template itself, so the first request for a type reuses the
        /// template before any clone is made.
        /// </summary>
        private readonly Dictionary<EnergyProductCardType, List<AEnergyCardView>> cardPool = new Dictionary<EnergyProductCardType, List<AEnergyCardView>>();
        private readonly Dictionary<EnergyProductCardType, List<AEnergyCardView>> activeCards = new Dictionary<EnergyProductCardType, List<AEnergyCardView>>();


        public void Init ()
        {
            Context.Inject (this);
            RegisterViewsToCardTypes ();
            HideTargetViews ();
        }

        private void RegisterViewsToCardTypes ()
        {
            if (cardTypeToViewTemplate != null)
                return;

            cardTypeToViewTemplate = new Dictionary<EnergyProductCardType, AEnergyCardView> ();

            // The true flag includes inactive children, so templates that are already disabled in
            // the scene are still found.
            AEnergyCardView[] shopCards = scrollRectContent.GetComponentsInChildren<AEnergyCardView> (true);

            foreach (AEnergyCardView shopCard in shopCards) {
                EnergyProductCardType viewProductCardType = shopCard.productCardType;
                // Only the first view found for a type becomes its template; later views of the
                // same type are logged and left as they are, neither pooled nor hidden.
                if (!cardTypeToViewTemplate.ContainsKey (viewProductCardType)) {
                    cardTypeToViewTemplate.Add (viewProductCardType, shopCard);
                    activeCards [viewProductCardType] = new List<AEnergyCardView> ();
                    cardPool [viewProductCardType] = new List<AEnergyCardView> { shopCard };
                    shopCard.gameObject.SetActive (false);
                } else {
                    Log.Warning ("Double defined view for : " + viewProductCardType + " - " + name);
                }
            }
        }

        public void HideTargetViews ()
        {
            // Listeners on clickedSignal are cleared so a reused card does not call handlers from
            // its previous use.
            foreach (KeyValuePair<EnergyProductCardType, List<AEnergyCardView>> entry in activeCards) {
                foreach (AEnergyCardView view in entry.Value) {
                    view.gameObject.SetActive (false);
                    view.clickedSignal.RemoveAllListeners();
                    view.OnReturnToPool ();
                    cardPool [entry.Key].Add (view);
                }
                activeCards [entry.Key].Clear ();
            }
        }

        public AEnergyCardView GetShopCardForType (EnergyProductCardType productCardType)
        {
            // Init must run first, since the template dictionary is null before it; an
            // unregistered type logs a warning and yields null.
            if (!cardTypeToViewTemplate.ContainsKey (productCardType)) {
                Log.Warning ("Failed to find a view for card type :" + productCardType + " - " + name);
                return null;
            }

            AEnergyCardView card;

            // A clone copies the deactivated template, so it starts inactive, like a pooled card;
            // activation is left to the caller. It is parented under the template's parent with
            // worldPositionStays false to keep its local layout.
            if (cardPool [productCardType].Count == 0) {
                card = Instantiate (cardTypeToViewTemplate [productCardType]);
                card.transform.SetParent (cardTypeToViewTemplate [productCardType].transform.parent, false);
            } else {
                // A reused card is moved to the end of the sibling order, so cards appear in the
                // order they are requested.
                card = cardPool [productCardType].RemoveAndGetLast ();
                card.transform.SetAsLastSibling ();
            }

            activeCards [productCardType].Add (card);
            return card;
        }

        public Sprite GetSprite (String spriteName)
        {
            return energySpriteLibrary.FindSprite (spriteName);
        }
    }

}
