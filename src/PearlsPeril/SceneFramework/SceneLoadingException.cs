/*
 * An exception carrying only a message, passed to the base Exception.
 */
using System;

namespace PearlsPeril.SceneFramework
{
	public class SceneLoadingException : Exception
	{
		public SceneLoadingException(string message) : base(message)
		{
		}
	}
}
