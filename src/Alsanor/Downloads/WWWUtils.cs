/*
 * Decides whether a request error string points to a network connection problem by searching it
 * for known phrases.
 */
using PearlsPeril.Shared;

namespace Alsanor.Downloads
{
	public static class WWWUtils
	{
		public static bool IsConnectionIssue (string error)
		{
			// Each phrase is matched case-insensitively anywhere in the text, so "Timeout reached
			// after 30s" counts as a connection issue.
			return error.Contains ("Unable to resolve host", System.StringComparison.OrdinalIgnoreCase)
			        || error.Contains ("Error host", System.StringComparison.OrdinalIgnoreCase)
			        || error.Contains ("failed to connect", System.StringComparison.OrdinalIgnoreCase)
			        || error.Contains ("Timeout reached", System.StringComparison.OrdinalIgnoreCase)
			        || error.Contains ("couldn't connect to host", System.StringComparison.OrdinalIgnoreCase)
			        || error.Contains ("No Connection", System.StringComparison.OrdinalIgnoreCase);
		}
	}
}
