/*
 * Declares a URL-initialized connector that sends string data and publishes responses through a
 * signal.
 */
using Alsanor.Signals;

namespace PearlsPeril.AdventureClubs
{
	public interface IAdventureClubsRequestConnector
	{
		PPSignal<AdventureClubsRequestResponseData> OnMessage
		{
			get;
		}
		void Init(string url);

		void Start();

		void Stop();

		void Destroy();

		void SendMessage(string data);
	}
}
