/*
 * Carries the missing asset bundle's name as its exception message.
 */
using System;

namespace Alsanor.Downloads
{
	public class MissingAssetBundleException : Exception
	{
		public MissingAssetBundleException(string bundleName) : base(bundleName)
		{
		}
	}
}
