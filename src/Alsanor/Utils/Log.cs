/*
 * Declares a log callback that takes a message and a severity, and the severity levels it accepts.
 */
namespace Alsanor.Utils
{
	public delegate void LogHandler (string message, SeverityId severity);

	public enum SeverityId {
		NotSet,
		Debug,
		Info,
		Warning,
		Error,
		Silent
	}
}
