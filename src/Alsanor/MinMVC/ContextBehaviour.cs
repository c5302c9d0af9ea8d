using Alsanor.MinMVC;
using UnityEngine;

namespace PearlsPeril.Shared
{
	/// <summary>
	/// A behaviour that reaches the game's context; subclasses inject themselves with
	/// Context.Inject(this).
	/// </summary>
	public class ContextBehaviour : MonoBehaviour
	{
		public static IContext Context { get; private set; }

		protected IContext context
		{
			get { return Context; }
		}

		public static void SetContext(IContext context)
		{
			Context = context;
		}
	}
}
