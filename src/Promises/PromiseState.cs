/*
 * Three promise states stored as a byte. Unfulfilled is 0, so it is the default.
 */
namespace Promises
{
	public enum PromiseState: byte
	{
		Unfulfilled,
		Failed,
		Fulfilled
	}
}
