/*
 * Delegates to System.Web's parser; "a=1&b=2" yields a=1 and b=2.
 */
using System.Collections.Specialized;

namespace Alsanor.Services.Tracking.Tools
{
	public static class HttpUtility
	{
		public static NameValueCollection ParseQueryString(string query)
		{
			return System.Web.HttpUtility.ParseQueryString(query);
		}
	}
}
