/*
 * Declares the gift-link flow: a feature switch, redemption, success and error popups as
 * coroutines, and a sponsors bundle loaded through a coroutine wrapper. A caller assigns the link
 * and tests it, but can't read it back.
 */
using System.Collections;
using System.Collections.Generic;
using PearlsPeril.Backend;
using UnityEngine;
using Alsanor.Coroutines;

namespace PearlsPeril.MobileGifting
{
    public interface IMobileGiftingService 
    {
        /// <summary>
        /// Write-only, so HasGiftLink is the only way to check it.
        /// </summary>
        string ActiveGiftLink { set; }
        bool IsFeatureEnabled { get; }
        bool HasGiftLink();
        IEnumerator RedeemGiftLink();
        IEnumerator ShowSuccessPopup(Dictionary<string, int> resources);
        /// <summary>
        /// Takes the invalidation reason from a GiftRedeemResponse.
        /// </summary>
        IEnumerator ShowErrorPopup(GiftRedeemResponse.InvalidationReason returnValueInvalidationReason);
        Wooroutine<MobileGiftingSponsorsBundle> LoadSponsorsBundle();
        void TryImmediateGiftRedeem();
        IEnumerator RedeemActiveGiftLinkRoutine();
    }
}
