/*
 * Fetches the bootstrap response from the backend, compares this build's version with the
 * response's minimum version, and hands the response and the forced-update flag to the bootstrap
 * model before logging both versions.
 */
namespace PearlsPeril.Shared
{
	using System.Collections;

	using Alsanor.MinMVC;
	using Alsanor.UnityFramework;
	using Alsanor.Coroutines;
	using PearlsPeril.Backend;
	using PearlsPeril.Journal;
	using PearlsPeril.Logging;
	
	public class MobileBootstrapper : IBootstrapper
	{
		[Inject]
		public IBootstrapBackendService backendService;

		[Inject]
		public IBootstrapModel bootstrapModel;

		[Inject]
		public BuildVersion buildVersion;

		[Inject]
		public ILog log;
		
		public IEnumerator Bootstrap()
		{
			// load definitions
			var coBootstrap = backendService.Bootstrap();
			yield return coBootstrap;
			BootstrapResponse response = coBootstrap.ReturnValue;

			bool needsForcedUpdate = false;
			string message = buildVersion.ToString();
			BuildVersion minVersion = BuildVersion.GetVersionFromString(response.min_version);
			// A build that fails the minimum check sets needsForcedUpdate; the min version is
			// parsed and turned back into a string before the comparison.
			needsForcedUpdate = !buildVersion.MatchMinVersion(minVersion.ToString());
			message += "---- min version: " + minVersion;
			
			bootstrapModel.StoreBootstrapResponse(response, needsForcedUpdate);
			log.Info("current version:", message);
		}
	}
}
