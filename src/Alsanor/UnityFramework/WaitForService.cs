using System;
using UnityEngine.Networking;

namespace Alsanor.UnityFramework
{
	/// <summary>
	/// This attribute is added to method returning Wooroutines in ContextBehaviours 
	/// like ASceneRoot to let them wait until all services, that are injected into the ContextBehaviout
	/// are initialized. This is usefull when a service initializer may return a Wooroutine when it is
	/// finished and e.g. the scene initialization shouldn't take place until this service is available.
	/// </summary>
	[AttributeUsage(AttributeTargets.Field, AllowMultiple = false)]
	public sealed class WaitForService : Attribute
	{
		/// <summary>
		/// Defaults to true; the attribute can be placed once per method.
		/// </summary>
		public readonly bool hasToBeInitialized;
		
		public WaitForService (bool hasToBeInitialized = true)
		{
			this.hasToBeInitialized = hasToBeInitialized;
		}
	}
}
