using Alsanor.MinMVC;

namespace MinMVC
{
	public static class Context
	{
		/// <summary>
		/// The first context the game added.
		/// </summary>
		public static Alsanor.MinMVC.IContext Root
		{
			get { return PPContext.Root; }
		}
	}
}
