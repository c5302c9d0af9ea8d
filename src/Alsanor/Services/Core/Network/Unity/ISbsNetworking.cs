/*
 * Declares a networking contract whose Send returns an enumerator of SbsResponse values, along
 * with a request factory, request-cache clearing and timing values from the last response.
 */
using System;
using System.Collections.Generic;

using UnityEngine.Networking;

namespace Alsanor.Services.Core.Network.Unity
{
	public interface ISbsNetworking
	{
		IEnumerator<SbsResponse> Send(SbsRequest sbsRequest);
		SbsRequestFactory RequestFactory { get; }

		void ClearRequestCache();

		DateTime LastResponseTimestamp { get; }
		DateTime LastResponseDeviceTimeUtc { get; }
		long LastResponseBootTime { get; }
	}
}
