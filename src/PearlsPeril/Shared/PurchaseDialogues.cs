/*
 * Shows the popups that follow a purchase: a daily-deal success screen, a product success screen,
 * and two localized notification popups for a failed or an initiated purchase. Each method is a
 * coroutine. It loads its UI scene root through the scene manager, waits for initialization, and
 * calls Show on the returned root. It then yields on that root's onDestroyedSignal, so a caller
 * that yields on the enumerator resumes only after the popup has been destroyed.
 */
using System.Collections;
using PearlsPeril.Config;
using PearlsPeril.DailyDeals;
using PearlsPeril.Localization;
using PearlsPeril.Shared;
using PearlsPeril.Shop;
using UnityEngine;
using Alsanor.Coroutines;
using Alsanor.MinMVC;
using Alsanor.UnityFramework;

namespace PearlsPeril.Shared
{
	public class PurchaseDialogues : IPurchaseDialogues
	{
		[Inject]
		public ILocalizationService localizationService;

		[Inject]
		public ISceneManager sceneManager;

		[Inject] public IIAPModel iapModel;

		public IEnumerator ShowDailyDealPurchaseSuccessDialogue(DailyDealData dailyDealData)
		{
			Wooroutine<DailyDealPurchaseSuccessUIRoot> routine = sceneManager.LoadSceneAndAwaitInitialization<DailyDealPurchaseSuccessUIRoot>(true, true);
			yield return routine;
			// ReturnValue is read only after the routine has been yielded, once loading and
			// initialization have finished.
			DailyDealPurchaseSuccessUIRoot root = routine.ReturnValue;
			root.Show(dailyDealData);
			yield return root.onDestroyedSignal.Await();
		}

		public IEnumerator ShowPurchaseSuccessDialogue(string productId, Sprite productImage)
		{
			// The configured product supplies the amount shown on the popup, and the localization
			// service turns that number into a locale-formatted string.
			ConfiguredProduct product = iapModel.GetConfiguredProduct(productId);
			string realAmount = localizationService.FormatNumber(product.Amount);

			Wooroutine<PurchaseSuccessUIRoot> purchaseSuccessRoutine = sceneManager.LoadSceneAndAwaitInitialization<PurchaseSuccessUIRoot>(true, true);
			yield return purchaseSuccessRoutine;
			PurchaseSuccessUIRoot root = purchaseSuccessRoutine.ReturnValue;

			root.Show(productImage, realAmount, "ho_highscore_chest.mp3");
			yield return root.onDestroyedSignal.Await();
		}

		public IEnumerator ShowPurchaseFailureDialogue()
		{
			string title = localizationService.GetText("popup.purchase_failed.title");
			string message = localizationService.GetText("popup.purchase_failed.message");
			string accept = localizationService.GetText("popup.purchase_failed.accept");
			// The fourth argument is null and the window mode is Dialog; the initiated-purchase
			// popup below is built the same way.
			var parameters = new GenericNotificationPopupParameters
			(
					title,
					message,
					accept,
					null,
					GenericNotificationPopupParameters.WindowMode.Dialog
			);

			Wooroutine<GenericNotificationPopupRoot> purchaseFailureRoutine = sceneManager.LoadSceneAndAwaitInitialization<GenericNotificationPopupRoot>(true, true);
			yield return purchaseFailureRoutine;
			purchaseFailureRoutine.ReturnValue.Show(parameters);
			yield return purchaseFailureRoutine.ReturnValue.onDestroyedSignal.Await();
		}

		public IEnumerator ShowPurchaseInitiatedDialogue()
		{
			string title = localizationService.GetText("popup.purchase_inprogress.title");
			string message = localizationService.GetText("popup.purchase_inprogress.message");
			// The accept label uses the same key as the failure popup, so both popups show the
			// same button text.
			string accept = localizationService.GetText("popup.purchase_failed.accept");
			var parameters = new GenericNotificationPopupParameters
			(
					title,
					message,
					accept,
					null,
					GenericNotificationPopupParameters.WindowMode.Dialog
			);

			Wooroutine<GenericNotificationPopupRoot> purchaseInitiatedRoutine = sceneManager.LoadSceneAndAwaitInitialization<GenericNotificationPopupRoot>(true, true);
			yield return purchaseInitiatedRoutine;
			purchaseInitiatedRoutine.ReturnValue.Show(parameters);
			yield return purchaseInitiatedRoutine.ReturnValue.onDestroyedSignal.Await();
		}
	}
}
