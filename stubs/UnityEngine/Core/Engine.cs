// Stand-in for the Unity engine: the player loop that runs the scripts' messages, coroutines and frames.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
	public static class Engine
	{
		static readonly List<GameObject> objects = new List<GameObject>();
		static readonly List<Object> toDestroy = new List<Object>();
		static readonly List<KeyValuePair<float, Action>> delayed = new List<KeyValuePair<float, Action>>();
		static readonly Dictionary<(Type, string), MethodInfo> methods = new Dictionary<(Type, string), MethodInfo>();
		static readonly Queue<Action> mainThread = new Queue<Action>();

		/// Every line the engine logs, as the console of the player shows it.
		public static event Action<string, LogType> Logged;

		public static bool QuitRequested { get; internal set; }

		internal static void Write(string message, LogType type) { Logged?.Invoke(message, type); }

		internal static void Register(GameObject go) { objects.Add(go); }

		internal static IEnumerable<GameObject> AllGameObjects() { return objects.Where(o => !o.destroyed).ToList(); }

		internal static IEnumerable<MonoBehaviour> Behaviours()
		{
			return objects.Where(o => !o.destroyed && o.activeInHierarchy).SelectMany(o => o.components.OfType<MonoBehaviour>()).Where(b => !b.destroyed && b.enabledValue).ToList();
		}

		/// Runs an action on the frame loop; safe to call from any thread.
		public static void RunOnMainThread(Action action) { lock (mainThread) mainThread.Enqueue(action); }

		internal static void Delay(float seconds, Action action) { delayed.Add(new KeyValuePair<float, Action>(Time.time + seconds, action)); }

		internal static MethodInfo FindMethod(Type type, string name)
		{
			if (methods.TryGetValue((type, name), out MethodInfo found))
				return found;
			for (Type t = type; t != null && found == null && t != typeof(MonoBehaviour); t = t.BaseType)
				found = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly).FirstOrDefault(m => m.Name == name && m.GetParameters().Length <= 1 && !m.IsAbstract);
			return methods[(type, name)] = found;
		}

		internal static bool Message(Object target, string name, object[] args)
		{
			if (!(target is MonoBehaviour || target is ScriptableObject) || target.destroyed)
				return false;
			MethodInfo method = FindMethod(target.GetType(), name);
			if (method == null)
				return false;
			try
			{
				object result = method.Invoke(target, method.GetParameters().Length == 0 ? null : args ?? new object[] { null });
				if (result is IEnumerator routine && target is MonoBehaviour behaviour && behaviour.gameObject.activeInHierarchy)
					behaviour.StartCoroutine(routine);
			}
			catch (TargetInvocationException e)
			{
				Debug.LogException(e.InnerException);
			}
			return true;
		}

		internal static void Activate(Component c)
		{
			if (c.destroyed)
				return;
			if (!c.awoken)
			{
				c.awoken = true;
				Message(c, "Awake", null);
			}
			if (c is Behaviour b && b.enabledValue && c.gameObject.activeInHierarchy && !c.destroyed)
			{
				Message(c, "OnEnable", null);
				(c as Animation)?.PlayAutomatically();
			}
		}

		internal static void DeactivateTree(GameObject go)
		{
			foreach (Component c in go.components.ToList())
			{
				if (c is MonoBehaviour mb)
					mb.StopAllCoroutines();
				if (c.awoken && c is Behaviour b && b.enabledValue)
					Message(c, "OnDisable", null);
			}
			foreach (Transform child in go.transform.children.ToList())
				if (child.gameObject.activeSelf)
					DeactivateTree(child.gameObject);
		}

		internal static void ScheduleDestroy(Object obj)
		{
			if (!toDestroy.Contains(obj))
				toDestroy.Add(obj);
		}

		internal static void DestroyNow(Object obj)
		{
			if (obj == null)
				return;
			if (obj is GameObject go)
			{
				foreach (Transform child in go.transform.children.ToList())
					DestroyNow(child.gameObject);
				if (go.activeInHierarchy)
					DeactivateTree(go);
				foreach (Component c in go.components.ToList())
				{
					if (c.awoken)
						Message(c, "OnDestroy", null);
					c.destroyed = true;
				}
				go.transform.parent?.children.Remove(go.transform);
				go.destroyed = true;
				objects.Remove(go);
			}
			else if (obj is Component c)
			{
				if (c is Transform)
				{
					DestroyNow(c.gameObject);
					return;
				}
				if (c is MonoBehaviour mb)
					mb.StopAllCoroutines();
				if (c.awoken && c is Behaviour b && b.enabledValue && c.gameObject.activeInHierarchy)
					Message(c, "OnDisable", null);
				if (c.awoken)
					Message(c, "OnDestroy", null);
				c.destroyed = true;
				c.gameObject.components.Remove(c);
			}
			else
				obj.destroyed = true;
		}

		/// Runs one frame: start, update, coroutines, late update, end of frame, destruction.
		public static void Step()
		{
			// Unlike Unity's loop, no FixedUpdate or physics step runs here; queued main-thread
			// actions and due Invoke calls come first, each failure logged without ending the
			// frame.
			Time.BeginFrame();
			lock (mainThread)
				while (mainThread.Count > 0)
					Try(mainThread.Dequeue());
			foreach (KeyValuePair<float, Action> due in delayed.Where(d => d.Key <= Time.time).ToList())
			{
				delayed.Remove(due);
				Try(due.Value);
			}
			SceneManager.ProcessLoads();
			ResumeLoaded();
			foreach (MonoBehaviour b in Behaviours())
				if (!b.started && b.awoken)
				{
					b.started = true;
					Message(b, "Start", null);
				}
			foreach (MonoBehaviour b in Behaviours())
				if (b.started && b.isActiveAndEnabled)
					Message(b, "Update", null);
			ResumeCoroutines(false);
			foreach (MonoBehaviour b in Behaviours())
				if (b.started && b.isActiveAndEnabled)
					Message(b, "LateUpdate", null);
			// Coroutines waiting on WaitForEndOfFrame resume right after LateUpdate, as nothing is
			// rendered here, while Unity resumes them after the frame is rendered.
			ResumeCoroutines(true);
			foreach (Object o in toDestroy.ToList())
				DestroyNow(o);
			toDestroy.Clear();
			Time.EndFrame();
		}

		/// A coroutine waiting on a load resumes as the load completes, before the loaded scene's scripts start.
		static void ResumeLoaded()
		{
			foreach (GameObject go in objects.Where(o => !o.destroyed).ToList())
				foreach (MonoBehaviour b in go.components.OfType<MonoBehaviour>().ToList())
					foreach (Coroutine c in b.coroutines.ToList())
						if (!c.finished && c.LoadDone)
							c.Step();
		}

		static void ResumeCoroutines(bool endOfFrame)
		{
			foreach (GameObject go in objects.Where(o => !o.destroyed).ToList())
				foreach (MonoBehaviour b in go.components.OfType<MonoBehaviour>().ToList())
					foreach (Coroutine c in b.coroutines.ToList())
						if (!c.finished && c.IsReady(endOfFrame))
							c.Step();
		}

		static void Try(Action action)
		{
			try
			{
				action();
			}
			catch (Exception e)
			{
				Debug.LogException(e);
			}
		}

		/// Sends a message to every script, as the host does on pause and quit.
		public static void Broadcast(string message, object argument)
		{
			foreach (MonoBehaviour b in Behaviours())
				Message(b, message, argument == null ? null : new[] { argument });
		}

		/// Destroys every object and sets the time scale back, so that a host or a test can load scene 0 afresh.
		public static void Reset()
		{
			foreach (GameObject go in objects.Where(o => o.transform.parent == null).ToList())
				DestroyNow(go);
			objects.Clear();
			toDestroy.Clear();
			delayed.Clear();
			QuitRequested = false;
			Time.timeScale = 1f;
			SceneManager.ResetScenes();
		}
	}
}
