using UnityEngine;
using System.Collections.Generic;
using System;

namespace Alsanor.Downloads
{
	/// <summary>
	/// Handle disposal of all www's in the scene. This will
	/// be used internally by all the but one WWWRunner can also dispose
	/// a sigle www before completly destroying it so that
	/// the dispose calls are not only deferred by the handler.
	/// </summary>
	public class WWWHandler : MonoBehaviour
	{
		List<DisposableWWW> disposeQueue = new List<DisposableWWW>();
		Coroutine disposeRoutine;

		/// <summary>
		/// Disposes the specified www and mark the runner
		/// as completed.
		/// </summary>
		/// <param name="www">Www.</param>
		/// <param name="tryUnloadAssetBundle">Turn on if for addressables and bundles. DON'T turn it on for textures and other files.</param>
		public void Dispose(WWW www, bool tryUnloadAssetBundle)
		{
			// A WWW that is not yet done cannot be disposed, so it is queued and retried later.
			var disposableWww = new DisposableWWW{www = www, unload = tryUnloadAssetBundle};

			if (!TryDispose(disposableWww))
			{
				Enqueue(disposableWww);
			}
			UpdateGameObjectName(-1);
		}


		/// <summary>
		/// Enqueue the specified www to be disposed by the
		/// handler after validation it's completed.
		/// </summary>
		/// <param name="disposableWWW">Www.</param>
		private void Enqueue(DisposableWWW disposableWWW)
		{
			disposeQueue.Add(disposableWWW);

			if (null == disposeRoutine)
			{
				disposeRoutine = StartCoroutine(DisposeRoutine());
			}
		}
		
		/// <summary>
		/// Cleans up all deferred www.
		/// </summary>
		/// <returns>The clean up routine.</returns>
		System.Collections.IEnumerator DisposeRoutine()
		{
			// Every 2 seconds the queue is rechecked until it is empty, then the routine clears
			// itself so Enqueue can start a new one.
			while (disposeQueue.Count > 0)
			{
				yield return new WaitForSeconds(2);

				for (int i = 0; i < disposeQueue.Count; i++)
				{
					if (TryDispose(disposeQueue[i]))
					{
						// Decrement keeps the index on the element that moved into the removed
						// slot.
						disposeQueue.RemoveAt(i--);
						UpdateGameObjectName(0);
					}
				}
			}
			disposeRoutine = null;
		}

		private bool TryDispose(DisposableWWW disposableWWW)
		{
			try
			{
				if (disposableWWW.www.isDone)
				{
					TryUnload(disposableWWW);
					disposableWWW.www.Dispose();
					return true;
				}
			}
			catch (NullReferenceException)
			{
				return true;
			}
			return false;
		}

		private void TryUnload(DisposableWWW disposableWWW)
		{
			// Bundles of failed requests are skipped; errors while unloading are swallowed.
			if (disposableWWW.unload && string.IsNullOrEmpty(disposableWWW.www.error))
			{					
				try
				{	// just in case the WWW's already been unloaded. may get an error for some reason we never figured out.
					if (disposableWWW.www.assetBundle)
					{
						disposableWWW.www.assetBundle.Unload(true);
					}
				}
				catch{ }
			}
		}

		public WWW TryGetOldWWWIfNotAlreadyDisposed(string url)
		{
			// Searched from newest to oldest; a found WWW is taken out of the queue so it is not
			// disposed while reused.
			for (int i = disposeQueue.Count - 1; i >= 0; i--)
			{
				try
				{
					var www = disposeQueue[i].www;
					if (www.url == url && string.IsNullOrEmpty(www.error))
					{
						disposeQueue.RemoveAt(i);
						return www;
					}
				}
				catch (NullReferenceException)
				{
					// gameObjects must have been destroyed
				}
			}
			return null;
		}

		public void UpdateGameObjectName(int activeDelta)
		{
		}
	}

    public class DisposableWWW
    {
        public WWW www;
        public bool unload;
    }
}
