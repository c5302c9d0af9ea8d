/*
 * Overrides the gifting service so the feature is always enabled, a gift link is always present,
 * and redeeming yields a fixed set of resource changes. Nothing is requested from a backend.
 */
using System;
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using PearlsPeril.Backend;

namespace PearlsPeril.MobileGifting
{
    public class FakeMobileGiftingService : MobileGiftingService
    {
        public override bool IsFeatureEnabled {
            get
            {
                return true;
            }
        }

        public override bool HasGiftLink()
        {
            return true;
        }

        public override IEnumerator RedeemGiftLink()
        {
            // A caller stepping through the enumerator first gets this end-of-frame wait and then
            // the GiftRedeemResponse as the second yielded value, so the response is not available
            // on the first step.
            yield return new WaitForEndOfFrame();
            // The rewards are fixed counts keyed by resource name, so every redemption reports the
            // same changes.
            GiftRedeemResponse response = new GiftRedeemResponse {
                    changes = new Dictionary<String, int> { {"cash", 2},
                                                            {"coins", 2},
                                                            {"energy", 2},
                                                            {"unlimited_energy", 1},
                                                            {"wood", 1},
                                                            {"hammer", 2},
                                                            {"iso_item", 76} 
                                                          }
                };
            yield return response;
        }
    }
}
