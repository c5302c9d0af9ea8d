/*
 * Sends one tracking event named device_information, carrying the device model reported by Unity.
 */
using System.Collections.Generic;
using UnityEngine;
using Alsanor.Services.Tracking;
using Alsanor.Tracking.Constants;

public static class DeviceInformation
{
	public static void Track()
	{
		Tracking.Track(CallId.EVENT, new Dictionary<string, object> { { "name", "device_information" }, { "model", SystemInfo.deviceModel } });
	}
}
