/*
 * Uses BuildErrorMessage's endpoint path as the message and keeps the raw server text in Data.
 */
namespace Alsanor.Downloads
{
	public class WWWSpecificResultException : WWWResultException
	{
		public WWWSpecificResultException(string url, string message) : base(url, BuildErrorMessage(url, message))
		{
			Data["error_message"] = message;
		}
	}
}
