using System;
using UnityEngine;

namespace Alsanor.Lambda.Control.Concurrent
{
	public static class Async
	{
		/// <summary>
		/// Hands the exception to the log as unhandled, where error reporting picks it up.
		/// </summary>
		public static void DispatchException(Exception exception)
		{
			Debug.LogException(exception);
		}
	}
}
