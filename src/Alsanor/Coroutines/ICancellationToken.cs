/*
 * Lets a running routine poll whether stopping has been requested.
 */
namespace Alsanor.Coroutines
{
	public interface ICancellationToken
	{
		bool IsCancellationRequested { get; }
	}
}
