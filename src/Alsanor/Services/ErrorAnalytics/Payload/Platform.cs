namespace Alsanor.Services.ErrorAnalytics.Payload.Information.Sbs
{
	/// <summary>
	/// The platform an error report comes from.
	/// </summary>
	public enum Platform
	{
		Unknown,
		IOS,
		Android
	}
}
