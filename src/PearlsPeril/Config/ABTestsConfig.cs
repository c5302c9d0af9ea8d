/*
 * Nested A/B test config: outer key, then inner key, then a group's creation time bounds, device
 * list and iOS-only filters.
 */
using System.Collections.Generic;

namespace PearlsPeril.Config
{
	public class ABTestsConfig : Dictionary<string, ABTestConfig>
	{
	}
	
	public class ABTestConfig : Dictionary<string, ABTestGroupConfig>
	{
	}
	
	public class ABTestGroupConfig
	{
		public float created_after;
		public float created_before;
		public List<string> device;
		public bool ios_only;
		public string ios_min_client_version;
	}
}
