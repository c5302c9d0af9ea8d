using Alsanor.Coroutines;
using PearlsPeril.GameState;

namespace PearlsPeril.Backend
{
	/// <summary>
	/// Order is Bootstrap, Init or FacebookInit, Setup, then Start or Sync; only Start and Sync use
	/// session routes.
	/// </summary>
	public interface IBootstrapBackendService : IBackendService
	{
		Wooroutine<BootstrapResponse> Bootstrap();

		Wooroutine<SetupResponseData> Setup(string userId);

		Wooroutine<SetupResponseData> FacebookSetup(string facebookId);

		/// <summary>
		/// Fully qualified because InitResponse is also visible through PearlsPeril.GameState.
		/// </summary>
		Wooroutine<PearlsPeril.Backend.InitResponse> Init();

		/// <summary>
		/// The request is sent again, up to retries times, while its reply fails the check.
		/// </summary>
		Wooroutine<FacebookInitResponse> FacebookInit(string facebookId, string facebookToken, string deviceUserId, int retries = 0);

		Wooroutine<StartResponseData> Start();

		/// <summary>
		/// accountType and deviceUserId choose which stored state is synced.
		/// </summary>
		Wooroutine<StartResponseData> Sync(string accountType, string deviceUserId);

		Wooroutine<RequestResponse> ResetProgression();
	}
}
