/*
 * Static wrappers translate a caller's environment name into a keychain environment name and
 * forward it to the matching ...ForEnvironment method. As a result, every public wrapper throws if
 * MapEnvironment rejects the input.
 */
using System;

namespace PearlsPeril.Shared
{
	public static class GZKeychainUnityBridge
	{
		public static string GetKeychainCredentialsForEnvironment(string env)
		{
            return null;
		}

		public static string GetServiceForEnvironment(string env)
		{
            return null;
		}

		public static bool DeleteDeviceAccountForEnvironment(string env)
		{
			return false;
		}

        public static string GetKeychainCredentials(string env)
		{
			return GetKeychainCredentialsForEnvironment(MapEnvironment(env));
		}

		public static string GetService(string env)
		{
			return GetServiceForEnvironment(MapEnvironment(env));
		}

		public static bool DeleteDeviceAccount(string env)
		{
			return DeleteDeviceAccountForEnvironment(MapEnvironment(env));
		}

		/// <summary>
		/// Only "staging", "production" and "ci" are accepted. "production" becomes "live", the
		/// other two pass through unchanged, and anything else, null included, throws.
		/// </summary>
		private static string MapEnvironment(string env)
		{
			switch (env)
			{
				case "staging":
					env = "staging";
					break;
				case "production":
					env = "live";
					break;
				case "ci":
					env = "ci";
					break;
				default:
					throw new Exception("Invalid environment.");
			}
			return env;
		}
	}
}
