using System;
using System.Collections.Generic;
using Alsanor.Signals;

namespace MinMVC
{
	/// <summary>
	/// Connects one mediated object to the rest of the game. Register runs on Init, then the
	/// object hears OnMediation; when the object is removed, Unregister runs and the signal
	/// listeners added through RegisterSignal are taken off.
	/// </summary>
	public abstract class Mediator<T> where T : class
	{
		protected T mediated;

		private readonly List<KeyValuePair<Signal, Action>> signalListeners = new List<KeyValuePair<Signal, Action>>();

		public void Init(T target)
		{
			mediated = target;
			var view = target as IMediatedView;
			if (view != null)
			{
				view.OnRemove += Remove;
			}
			var behaviour = target as IMediatedBehaviour;
			if (behaviour != null)
			{
				behaviour.OnRemove.AddListener(Remove);
			}
			Register();
			if (view != null)
			{
				view.OnMediation();
			}
			else if (target is IMediated)
			{
				((IMediated)target).OnMediation();
			}
		}

		protected virtual void Register()
		{
		}

		protected virtual void Unregister()
		{
		}

		protected void RegisterSignal(Signal signal, Action callback)
		{
			signal.AddListener(callback);
			signalListeners.Add(new KeyValuePair<Signal, Action>(signal, callback));
		}

		private void Remove()
		{
			Unregister();
			foreach (var listener in signalListeners)
			{
				listener.Key.RemoveListener(listener.Value);
			}
			signalListeners.Clear();
			mediated = null;
		}
	}
}
