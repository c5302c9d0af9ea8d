/*
 * Shows the popup for a gift code that failed to redeem. The popup stays invisible from Awake
 * until SetInvalidationReason maps the reason to a localization key, fills the message label and
 * makes the canvas group opaque.
 */
using Alsanor.UI;
using Alsanor.Coroutines;

using UnityEngine;
using System.Collections.Generic;
using TMPro;
using PearlsPeril.Logging;
using PearlsPeril.Localization;
using Alsanor.MinMVC;
using Alsanor.Signals;
using PearlsPeril.Backend;

namespace PearlsPeril.MobileGifting
{
	public class InvalidGiftReceiptPopupRoot : ABaseSceneRoot
	{
		[Inject]
		public ILocalizationService localizationService;

		[Inject]
		public IMobileGiftingService mobileGiftingService;

		[SerializeField]
		TextMeshProUGUI messageLabel;

		[SerializeField]
		CanvasGroup canvasGroup;


		/// <summary>
		/// Three reasons (None, InvalidCode, EmptyGiftCode) share the generic invalid-code text.
		/// Only Expired and AlreadyRedeemed get their own messages.
		/// </summary>
		private readonly Dictionary<GiftRedeemResponse.InvalidationReason,string> locaKeysForInvalidationReason = 
			new Dictionary<GiftRedeemResponse.InvalidationReason,string>
		{
			{GiftRedeemResponse.InvalidationReason.None, "popup.mobilegifting.code.popup.invalid"},
			{GiftRedeemResponse.InvalidationReason.Expired, "popup.mobilegifting.code.expired"},
			{GiftRedeemResponse.InvalidationReason.InvalidCode, "popup.mobilegifting.code.popup.invalid"},
			{GiftRedeemResponse.InvalidationReason.AlreadyRedeemed, "popup.mobilegifting.code.redeemed"},
			{GiftRedeemResponse.InvalidationReason.EmptyGiftCode, "popup.mobilegifting.code.popup.invalid"}
		};
	

		protected override void Awake ()
		{
			// Hidden here so the popup never flashes empty text before a reason is set.
			canvasGroup.alpha = 0;
			base.Awake ();
		}


		public void SetInvalidationReason(GiftRedeemResponse.InvalidationReason invalidationReason)
		{
			// Any reason without an entry is shown with the None text rather than failing the
			// dictionary lookup.
			if (!locaKeysForInvalidationReason.ContainsKey (invalidationReason)) 
			{
				// Use default invalidation reason if the current is unknown
				invalidationReason = GiftRedeemResponse.InvalidationReason.None;
			}

			string textKey = locaKeysForInvalidationReason [invalidationReason];
			messageLabel.text = localizationService.GetText (textKey);
			canvasGroup.alpha = 1;
		}
    }
}
