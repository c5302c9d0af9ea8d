using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace Alsanor.Signals
{
	/// <summary>
	/// Waits for the next click of a button: the coroutine from Await ends on the first frame
	/// after it.
	/// </summary>
	public class ButtonClickAwaitSignal
	{
		readonly AwaitSignal clicked = new AwaitSignal();

		public ButtonClickAwaitSignal (Button button)
		{
			UnityAction onClick = null;
			onClick = () =>
			{
				button.onClick.RemoveListener(onClick);
				clicked.Dispatch();
			};
			button.onClick.AddListener(onClick);
		}

		public Coroutine Await ()
		{
			return clicked.Await();
		}
	}
}
