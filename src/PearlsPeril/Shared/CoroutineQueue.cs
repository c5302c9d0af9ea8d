/*
 * Runs queued coroutines one at a time. Each QueueAction call, and each finished action, starts a
 * WorkRoutine that starts the next queued action only while none is active. A null action just
 * triggers that check.
 */
using System.Collections.Generic;
using System.Collections;
using UnityEngine;

namespace PearlsPeril.Shared 
{
	public class CoroutineQueue : MonoBehaviour 
	{
		Coroutine activeAction;
		List<IEnumerator> queuedActions = new List<IEnumerator> ();
		
		public void QueueAction(IEnumerator action) 
		{	
			if (action != null) {
				queuedActions.Add (action);		
			}
			Work ();
		}

		IEnumerator WorkRoutine() 
		{
			if (activeAction == null && queuedActions.Count > 0) {
				var actionToStart = queuedActions.RemoveAndGetAt(0);
				activeAction = StartCoroutine (actionToStart);
				yield return activeAction;
				activeAction = null;
				Work ();
			}
		}

		void Work() 
		{
			if (gameObject != null) {
				StartCoroutine (WorkRoutine ());
			}
		}
	}
}
