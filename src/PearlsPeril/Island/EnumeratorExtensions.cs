using System;
using System.Collections;

namespace PearlsPeril.Island
{
	public static class EnumeratorExtensions
	{
		/// <summary>
		/// Runs the routine, then the one that next makes; next is called only once the first has
		/// ended.
		/// </summary>
		public static IEnumerator ContinueWith(this IEnumerator routine, Func<IEnumerator> next)
		{
			yield return routine;
			yield return next();
		}
	}
}
