/*
 * Listens for app links once Init has run, and ignores any string that is null or not an absolute
 * URI. For each accepted link it records the session's launch source, and for the "gift" event
 * type it starts a gift redemption. The link's query parameters become a string dictionary. If
 * that dictionary has a gift_link entry, the value is passed to the gifting service before an
 * immediate redeem is requested. Cleanup must pair with Init to detach the handler.
 */
namespace PearlsPeril.Shared
{
    using System;
    using System.Linq;
    using MobileGifting;

    using Alsanor.Services.Tracking.Calls;
    using Alsanor.Services.Tracking.Tools;
    using Tracking;

    using MinMVC = Alsanor.MinMVC;

    public class AppLinksUtility
    {
        [MinMVC.Inject]
        public PearlsPeril.MobileGifting.IMobileGiftingService mobileGiftingService;

        [MinMVC.Inject]
        public ISessionService sessionService;

        public AppLinksUtility()
        {
        }

        public void Init()
        {
            // The event is static, so its delegate keeps this instance reachable until Cleanup
            // removes it.
            AppLinks.OnAppLink += HandleAppLink;
        }

        [MinMVC.Cleanup]
        public void Cleanup()
        {
            AppLinks.OnAppLink -= HandleAppLink;
        }

        public void HandleAppLink(string applink)
        {
            if (applink == null || !Uri.IsWellFormedUriString(applink, UriKind.Absolute))
            {
                return;
            }

            var uri = new Uri(applink);

            string eventType = AppLinks.GetEventType(uri);
            var queryParams = HttpUtility.ParseQueryString(uri.Query);

            // Null or empty keys are skipped because ToDictionary throws on a null key.
            var trackingParams = queryParams.AllKeys
                .Where(x => !String.IsNullOrEmpty(x))
                .ToDictionary(key => key, key => queryParams[key]);

            SetLaunchSourceForSession(uri);

            if (eventType == "gift")
            {
                HandleGiftLink(trackingParams);
            }
        }

        void SetLaunchSourceForSession(Uri uri)
        {
            if (uri.Scheme == "pphelpshift")
            {
                sessionService.SessionLaunchSource = AppLaunchSource.HELPSHIFT_CAMPAIGN;
            }
            else
            {
                sessionService.SessionLaunchSource = AppLaunchSource.APPLINK;
            }
        }

        void HandleGiftLink(System.Collections.Generic.Dictionary<string, string> trackingParams)
        {
            // A gift link without gift_link changes only the launch source.
            if (trackingParams.ContainsKey("gift_link"))
            {
                mobileGiftingService.ActiveGiftLink = trackingParams["gift_link"];
                mobileGiftingService.TryImmediateGiftRedeem();
            }
        }
    }
}
