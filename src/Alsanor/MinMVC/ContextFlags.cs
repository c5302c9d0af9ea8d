using System;

namespace Alsanor.MinMVC
{
	/// <summary>
	/// Exception makes a type the context cannot supply an error instead of a null.
	/// </summary>
	[Flags]
	public enum ContextFlags
	{
		None = 0,
		Exception = 1
	}

	/// <summary>
	/// NoCache makes every request build a new instance instead of sharing one.
	/// </summary>
	[Flags]
	public enum RegisterFlags
	{
		None = 0,
		NoCache = 1
	}
}
