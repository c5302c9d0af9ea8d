using System.Collections;
using UnityEngine;
using Alsanor.MinMVC;
using Alsanor.Signals;
using Alsanor.UnityFramework;
using PearlsPeril.Shared;

namespace Alsanor.TriggerManager
{
	/// <summary>
	/// Runs the pending triggers in order, one at a time; triggers that count stop once MaxPopups
	/// have been shown, and a final trigger ends the run.
	/// </summary>
	public class TriggerManager : MonoBehaviour
	{
		[Inject]
		public ISceneManager sceneManager;

		public readonly PPSignal triggersFinished = new PPSignal();

		public bool IsExecuting { get; private set; }

		public virtual int MaxPopups
		{
			get { return int.MaxValue; }
		}

		protected virtual ATrigger[] Triggers
		{
			get { return GetComponents<ATrigger>(); }
		}

		public IEnumerator Run()
		{
			IsExecuting = true;
			int count = 0;
			foreach (var trigger in Triggers)
			{
				if (!trigger.IsPending || (trigger.IncreasesCount && count >= MaxPopups))
				{
					continue;
				}
				bool completed = false;
				trigger.CompletedSignal.AddListenerOnce(() => completed = true);
				trigger.Trigger();
				while (!completed && !(trigger is APendingTrigger))
				{
					yield return null;
				}
				if (trigger.IncreasesCount)
				{
					count++;
				}
				if (trigger.IsFinal)
				{
					break;
				}
			}
			IsExecuting = false;
			triggersFinished.Dispatch();
		}

		/// <summary>
		/// Loads the popup and waits until it is closed again.
		/// </summary>
		public static IEnumerator LoadAndWaitPopup<T>() where T : UnityFramework.ASceneRoot
		{
			var popup = ContextBehaviour.Context.Get<ISceneManager>().LoadSceneAndAwaitInitialization<T>();
			yield return popup;
			yield return popup.ReturnValue.onDestroyedSignal.Await();
		}
	}
}
