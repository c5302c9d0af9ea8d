using System;
using UnityEngine;

namespace Alsanor.Lambda.Control.Concurrent
{
	public static class Async
	{
		/// <summary>
		/// Hands the exception to the engine's log, where the game's error handling receives it.
		/// </summary>
		public static void DispatchException(Exception exception)
		{
			Debug.LogException(exception);
		}
	}
}
