using System.Collections.Generic;
using Alsanor.Core.DeviceInfo;
using UnityEngine;

namespace Alsanor.Services.Tracking.Parameters
{
	/// <summary>
	/// The fields every call carries: environment, platform and the install's device id.
	/// </summary>
	public class BaseParameters : IParameterProvider
	{
		public void AddParametersTo(Dictionary<string, object> data)
		{
			data["env"] = (int)Tracking.Environment;
			data["platform"] = Application.platform.ToString();
			data["device_id"] = DeviceId.uniqueIdentifier;
		}
	}
}
