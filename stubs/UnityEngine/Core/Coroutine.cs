// Stand-in for the Unity engine: coroutines and the instructions they yield.
using System;
using System.Collections;

namespace UnityEngine
{
	public class YieldInstruction
	{
	}

	public sealed class Coroutine : YieldInstruction
	{
		readonly MonoBehaviour owner;
		internal readonly IEnumerator routine;
		internal readonly string methodName;
		object waitingOn;
		float resumeAt;
		int yieldedFrame;
		internal bool finished;

		internal Coroutine(MonoBehaviour owner, IEnumerator routine)
		{
			this.owner = owner;
			this.routine = routine;
			methodName = routine.GetType().Name.Split('>')[0].TrimStart('<');
		}

		internal void Stop()
		{
			finished = true;
			owner.coroutines.Remove(this);
		}

		internal bool IsReady(bool endOfFrame)
		{
			if (waitingOn is WaitForEndOfFrame)
				return endOfFrame;
			if (endOfFrame)
				return false;
			switch (waitingOn)
			{
				case WaitForSeconds w:
					return Time.time >= resumeAt;
				case Coroutine c:
					return c.finished;
				case AsyncOperation a:
					return a.isDone;
				case CustomYieldInstruction custom:
					return Time.frameCount > yieldedFrame && !custom.keepWaiting;
				default:
					return Time.frameCount > yieldedFrame;
			}
		}

		internal bool WaitsOnCompletedLoad { get { return waitingOn is AsyncOperation a && a.isDone; } }

		internal void Step()
		{
			try
			{
				if (!routine.MoveNext())
				{
					Stop();
					return;
				}
			}
			catch (Exception e)
			{
				Stop();
				Debug.LogException(e);
				return;
			}
			yieldedFrame = Time.frameCount;
			waitingOn = routine.Current;
			if (waitingOn is WaitForSeconds seconds)
				resumeAt = Time.time + seconds.seconds;
			else if (waitingOn is IEnumerator nested && !(waitingOn is CustomYieldInstruction))
				waitingOn = owner.StartCoroutine(nested);
		}
	}

	public sealed class WaitForSeconds : YieldInstruction
	{
		internal readonly float seconds;

		public WaitForSeconds(float seconds) { this.seconds = seconds; }
	}

	public class WaitForSecondsRealtime : CustomYieldInstruction
	{
		float waitUntil = -1f;

		public WaitForSecondsRealtime(float time) { waitTime = time; }

		public float waitTime { get; set; }

		public override bool keepWaiting
		{
			get
			{
				if (waitUntil < 0f)
					waitUntil = Time.realtimeSinceStartup + waitTime;
				return Time.realtimeSinceStartup < waitUntil;
			}
		}
	}

	public sealed class WaitForEndOfFrame : YieldInstruction
	{
	}

	public sealed class WaitForFixedUpdate : YieldInstruction
	{
	}

	public abstract class CustomYieldInstruction : IEnumerator
	{
		public abstract bool keepWaiting { get; }

		public object Current { get { return null; } }

		public bool MoveNext() { return keepWaiting; }

		public virtual void Reset() { }
	}

	public sealed class WaitUntil : CustomYieldInstruction
	{
		readonly Func<bool> predicate;

		public WaitUntil(Func<bool> predicate) { this.predicate = predicate; }

		public override bool keepWaiting { get { return !predicate(); } }
	}

	public sealed class WaitWhile : CustomYieldInstruction
	{
		readonly Func<bool> predicate;

		public WaitWhile(Func<bool> predicate) { this.predicate = predicate; }

		public override bool keepWaiting { get { return predicate(); } }
	}

	public class AsyncOperation : YieldInstruction
	{
		bool done;

		public bool isDone { get { return done; } }

		public float progress { get; internal set; }

		public bool allowSceneActivation { get; set; } = true;

		public int priority { get; set; }

		public event Action<AsyncOperation> completed;

		internal void Complete()
		{
			progress = 1f;
			done = true;
			completed?.Invoke(this);
		}
	}
}
