namespace PearlsPeril.Logging
{
	/// <summary>
	/// Sends lines to the error server as breadcrumbs, so they arrive with the next error report.
	/// </summary>
	public class ServerAppender : ILogAppender
	{
		public void Append(LogLevel level, string line)
		{
			Alsanor.Services.ErrorAnalytics.ErrorAnalytics.AddBreadcrumb(line);
		}
	}
}
