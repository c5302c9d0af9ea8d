/*
 * Connector whose members all do nothing, so OnMessage never fires and sent data is discarded.
 * With it, the service's lists change only through the service's own accept, reject and
 * acknowledge calls.
 */
using PearlsPeril.Shared;
using Alsanor.Services.ErrorAnalytics;
using Alsanor.Signals;

namespace PearlsPeril.AdventureClubs
{
    public class AdventureClubsRequestWebGlConnector : IAdventureClubsRequestConnector
    {
        public PPSignal<AdventureClubsRequestResponseData> OnMessage { get; private set; }
            
        public AdventureClubsRequestWebGlConnector()
        {
            OnMessage = new PPSignal<AdventureClubsRequestResponseData>();
        }

        public void Init(string url)
        {
        }

        public void Start()
        {
        }

        public void Stop()
        {
        }

        public void Destroy()
        {
        }

        public void SendMessage(string data)
        {
        }
    }
}
