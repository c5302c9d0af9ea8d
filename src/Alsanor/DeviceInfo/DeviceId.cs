namespace Alsanor.DeviceInfo
{
	/// <summary>
	/// The install's device id, as kept by Alsanor.Core.DeviceInfo.DeviceId.
	/// </summary>
	public static class DeviceId
	{
		public static string uniqueIdentifier
		{
			get { return Core.DeviceInfo.DeviceId.uniqueIdentifier; }
		}
	}
}
