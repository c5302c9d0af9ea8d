/*
 * Message-only exception thrown when a cached asset bundle fails to load.
 */
using System;

namespace Alsanor.Downloads
{
	public class AssetBundleCacheException : Exception
	{
		public AssetBundleCacheException(string message) : base(message)
		{

		}
	}
}
