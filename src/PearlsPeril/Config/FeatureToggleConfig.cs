/*
 * Lists feature switches, each with an id, a global enabled flag, a minimum version string, named
 * matcher criteria and per-platform enabled flags keyed by platform name.
 */
using System.Collections.Generic;
using PearlsPeril.Shared.Matcher;

namespace PearlsPeril.Config
{
	public class FeaturesConfig : List<FeatureConfigEntry>
	{
	}
	
	public class FeatureConfigEntry
	{
		public string id;

		public bool enabled;

		public string minVersion;

		public Dictionary<string, MatcherCriteria> availabilityCriterias;

		public Dictionary<string, FeaturePlatformConfigEntry> platform;
	}
	
	public class FeaturePlatformConfigEntry
	{
		public bool enabled;
	}
}
