/*
 * Defines the exceptions that WWWRunner's request routine throws. Each carries the request url, an
 * error text that is also returned as Message, and optionally the result read so far. The
 * subclasses fix the text for lost connection, WWW errors, timeouts, failed or empty result
 * extraction, and endpoint parsing.
 */
namespace Alsanor.Downloads
{
	/// <summary>
	/// A base class for wwwexceptions.
	/// </summary>
	public abstract class WWWException : System.Exception
	{
		public string url;
		public string error;
		public object result;

		public WWWException(string url, string error, object result) 
			: base(error) 
		{
			this.url = url;
			this.error = error;
			this.result = result;
		}

		public override string Message {
			get {
				return error;
			}
		}
	}

	public class WWWNotConnectedException : WWWException
	{
		public const string COULDNT_CONNECT_HOST = "couldn't connect to host";
		/// <summary>
		/// NO_CONNECTION is the text WWWRunner uses when its connection check fails or when a final
		/// error is judged to be a connection issue.
		/// </summary>
		public const string NO_CONNECTION = "No Connection";
		public WWWNotConnectedException(string url, string error) 
			: base(url, error, null)
		{}
	}

	public class WWWErrorException : WWWException 
	{		
		public WWWErrorException(string url, string error, object result) 
			: base(url, error, result)
		{}
	}

	/// <summary>
	/// Thrown when the www requests doesn't finish within the expected period of time.
	/// </summary>
	public class WWWTimeoutException : WWWException
	{
		public const string TIMEOUT_REACHED = "Timeout reached";
		/// <summary>
		/// Download progress, from 0 to 1, at the moment the stall timeout was reached.
		/// </summary>
		public float progress;
		public WWWTimeoutException(string url, float progress) 
			: base(url, TIMEOUT_REACHED, null)
		{
			this.progress = progress;
		}
	}

	public class WWWGetResultException : WWWException
	{
		/// <summary>
		/// Only the caught exception's message is copied into the text; the exception object itself
		/// is not passed to the base class.
		/// </summary>
		public WWWGetResultException(string url, System.Type resultType, System.Exception ex) 
			: base(url, string.Format("Error while retrieving result of type {0} from www: {1}", resultType, ex.Message), null)
		{}
	}

	public class WWWEmptyResultException : WWWException
	{
		public WWWEmptyResultException(string url) 
			: base(url, "Retrieved result is null! Is your fucking charles turned on???", null)
		{}
	}

	public class WWWParseUrlException : WWWException
	{
		public WWWParseUrlException(string url, string endPoint) 
			: base(url, string.Format("Failed to parse endpoint with response code 201. Endpoint: {0}", endPoint), null)
		{}
	}
}
