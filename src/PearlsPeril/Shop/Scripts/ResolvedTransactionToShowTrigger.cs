/*
 * Trigger that shows the outcome of one resolved purchase per run while the IAP model holds
 * resolved transactions. Each run takes the next transaction and removes it from the model. It
 * then shows a daily-deal animation, a TLOPurchaseSuccessUIRoot scene or the standard purchase
 * success dialogue, depending on the product. CompletedSignal is dispatched once that presentation
 * has finished.
 */
using System.Collections;
using System.Linq;
using PearlsPeril.Backend;
using PearlsPeril.Config;
using PearlsPeril.DailyDeals;
using PearlsPeril.Localization;
using Shared.Scripts.UI;
using UnityEngine;
using Alsanor.MinMVC;
using Alsanor.UguiExtensions.SpriteLibrary;
using Alsanor.UnityFramework;

namespace PearlsPeril.Shop.Scripts
{
	public class ResolvedTransactionToShowTrigger : Alsanor.TriggerManager.ATrigger
	{
		[Inject]
		public IIAPModel iapModel;

		[Inject]
		public ILocalizationService localizationService;

		[Inject]
		public PearlsPeril.Shared.IPurchaseDialogues purchaseDialogues;

		[Inject]
		public IDailyDealController dailyDealController;

		[Inject]
		public ShowDailyDealPurchaseAnimation showDailyDealPurchaseAnimation;

		[SerializeField]
		private SpriteLibrary salesImages;
		[SerializeField]
		private SpriteLibrary productImages;

		public override bool IsPending
		{
			get
			{
				return iapModel.HasResolvedTransactions;
			}
		}

		public override void Trigger()
		{
			StartCoroutine(TriggerRoutine());
		}

		private IEnumerator TriggerRoutine()
		{
			TransactionResult transactionResult = iapModel.GetNextResolvedTransaction();
			// The transaction is removed before any dialogue runs, so IsPending reflects only the
			// remaining transactions while this one is on screen.
			iapModel.RemoveResolvedTransaction(transactionResult);

			ConfiguredProduct product = iapModel.GetConfiguredProduct(transactionResult.productId);

			if(IsDailyDeal(product))
			{
				// The first reservation is used as the bonus. With no reservations, or a null
				// list, an empty ResourceEntry is passed with its default type, subtype and
				// amount.
				ResourceEntry bonus = transactionResult.reservations?.FirstOrDefault() ?? new ResourceEntry();
				DailyDealData dailyDeal = dailyDealController.RecreateDailyDeal(product, bonus.type, bonus.subtype, bonus.amount);
				yield return showDailyDealPurchaseAnimation.Execute(dailyDeal);
			}
			else if(IsTLO(product))
			{
				var woo = sceneManager.LoadSceneAndAwaitInitialization<TLOPurchaseSuccessUIRoot>(true, true);
				yield return woo;
				var root = woo.ReturnValue;
				root.Show(SalesUIRoot.CreateSaleItemViewModels(product, localizationService, salesImages));
				yield return root.onDestroyedSignal.Await();
			}
			else
			{
				Sprite sprite = GetImage(product);
				yield return purchaseDialogues.ShowPurchaseSuccessDialogue(product.id, sprite);
			}

			// Dispatched after whichever branch ran has finished yielding.
			CompletedSignal.Dispatch();
		}

		private bool IsDailyDeal(ConfiguredProduct product)
		{
			return product.currency_shop == "dailydeal";
		}

		private bool IsTLO(ConfiguredProduct product)
		{
			// Products with a sales config, welcome offers and vouchers all use the TLO success
			// scene.
			return product.salesConfig != null || iapModel.IsWelcomeOffer(product.id) || iapModel.IsVoucher(product.id);
		}

		private Sprite GetImage(ConfiguredProduct product)
		{
			// The key is built from the shop and the size; for example, shop "coins" and size 3
			// give "CURRENCY-icon-coins-new-3".
			return productImages[string.Format("CURRENCY-icon-{0}-new-{1}", product.currency_shop, product.size)];
		}
	}
}
