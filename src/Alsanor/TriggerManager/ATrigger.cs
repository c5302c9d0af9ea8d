/*
 * Base behaviour for triggers: subclasses implement Trigger, may override the pending, final and
 * counting flags, and get a scene manager injected.
 */
using UnityEngine;
using Alsanor.MinMVC;
using Alsanor.Signals;
using Alsanor.UnityFramework;

namespace Alsanor.TriggerManager
{
	public abstract class ATrigger : MonoBehaviour
	{
		[Inject]
		public ISceneManager sceneManager;

		public readonly PPSignal CompletedSignal = new PPSignal();

		public virtual bool IsPending
		{
			get { return true; }
		}

		public virtual bool IsFinal
		{
			get { return false; }
		}

		public virtual bool IncreasesCount
		{
			get { return true; }
		}

		public abstract void Trigger();
	}
}
