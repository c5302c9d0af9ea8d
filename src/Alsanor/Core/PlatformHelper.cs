using UnityEngine;

namespace Alsanor.Core.Utilities
{
	public static class PlatformHelper
	{
		/// <summary>
		/// The platform the build targets; in a player it is the platform it runs on.
		/// </summary>
		public static RuntimePlatform targetPlatform
		{
			get { return Application.platform; }
		}
	}
}
