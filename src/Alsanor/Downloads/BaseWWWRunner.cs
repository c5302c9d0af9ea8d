/*
 * Lazily creates one WWWHandler game object shared by every subclass; the callback passed at
 * creation clears the field, so a later access builds a new one.
 */
using UnityEngine;

namespace Alsanor.Downloads
{
	public abstract class BaseWWWRunner
	{
		private static WWWHandler _handler;

		protected BaseWWWRunner ()
		{
		}

		protected static WWWHandler Handler {
			get {
				if (_handler == null) {
					_handler = UnityUtil.CreateGameObjectWithBehaviour<WWWHandler> ("WWWHandler", true, HideFlags.DontSaveInEditor, () => { _handler = null; });
				}

				return _handler;
			}
		}
	}
}
