using System;
using System.Collections.Generic;

namespace Alsanor.UnityFramework
{
	public static class BackButtonHandler
	{
		static readonly List<Action> handlers = new List<Action>();

		public static void PushBackButtonHandler(Action handler)
		{
			handlers.Add(handler);
		}

		public static void PopBackButtonHandler(Action handler)
		{
			int index = handlers.LastIndexOf(handler);
			if (index >= 0)
			{
				handlers.RemoveAt(index);
			}
		}
	}
}
