/*
 * Declares tracking for Facebook login, Open Graph stories, inbox rewards, and app requests that
 * are sent, accepted or rejected. TrackRequestSent takes the SDK request result together with the
 * backend users, the tracking source and a select-all flag.
 */
using System.Collections.Generic;
using Facebook.Unity;
using PearlsPeril.Backend;
using PearlsPeril.MultiFriendSelector;
using PearlsPeril.Tracking;

namespace PearlsPeril.Shared
{
    public interface IFacebookTrackingService
    {
        void TrackLogin(string trackingId, bool grantedPermissionToPublish);
        void TrackOpenGraphStory(string path, Dictionary<string, object> parameters);
        /// <summary>
        /// Takes separate counts of coins, energy and tickets received.
        /// </summary>
        void TrackInboxRequests(int coinsReceived, int energyReceived, int ticketsReceived);
        void TrackRequestSent(FacebookRequestService.RequestType type, IAppRequestResult appRequestResult, 
                              List<FBBackendUser> backendUsers, TrackingSource trackingSource, bool isSelectAllUsed);
        void TrackRequestAccepted(InboxRequest inboxRequest);
        void TrackRequestRejected(InboxRequest inboxRequest);

    }
}
