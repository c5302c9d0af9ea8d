using System.Collections.Generic;

namespace Alsanor.MinMVC
{
	/// <summary>
	/// The named contexts of the game. The first one added is the root.
	/// </summary>
	public static class PPContext
	{
		private static readonly Dictionary<string, IContext> contexts = new Dictionary<string, IContext>();

		public static IContext Root { get; private set; }

		/// <summary>
		/// A context added under a name in use replaces the old one, also as root.
		/// </summary>
		public static IContext Add(string name, ContextFlags flags)
		{
			IContext replaced;
			contexts.TryGetValue(name, out replaced);
			var context = new Context(flags);
			contexts[name] = context;
			if (Root == null || Root == replaced)
			{
				Root = context;
			}
			return context;
		}

		public static void ClearContextDictionary()
		{
			contexts.Clear();
			Root = null;
		}
	}
}
