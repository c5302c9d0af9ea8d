// Stand-in for the Unity engine: game objects and the components they hold.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
	public sealed class GameObject : Object
	{
		internal readonly List<Component> components = new List<Component>();
		internal bool activeSelfValue = true;
		Scene sceneValue;

		public GameObject() : this("New Game Object") { }

		public GameObject(string name) : this(name, false, true) { }

		public GameObject(string name, params Type[] components) : this(name, components.Contains(typeof(RectTransform)), true)
		{
			foreach (Type type in components.Where(t => !typeof(Transform).IsAssignableFrom(t)))
				AddComponent(type);
		}

		internal GameObject(string name, bool rect, bool register)
		{
			this.name = name;
			Transform t = rect ? new RectTransform() : new Transform();
			t.gameObjectValue = this;
			components.Add(t);
			transform = t;
			scene = SceneManager.GetActiveScene();
			Engine.Register(this);
		}

		public Transform transform { get; internal set; }

		public GameObject gameObject { get { return this; } }

		/// <summary>
		/// Any string is accepted as a tag in this stub, unlike Unity, which throws when a tag that
		/// is not defined is set.
		/// </summary>
		public string tag { get; set; } = "Untagged";

		/// <summary>
		/// Any number is stored as the layer here, unlike Unity, which logs an error for a layer
		/// outside 0 to 31.
		/// </summary>
		public int layer { get; set; }

		public Scene scene
		{
			get { return transform.parent != null ? transform.root.gameObject.sceneValue : sceneValue; }
			internal set { sceneValue = value; }
		}

		public bool activeSelf { get { return activeSelfValue; } }

		public bool activeInHierarchy { get { return !destroyed && activeSelfValue && (transform.parent == null || transform.parent.gameObject.activeInHierarchy); } }

		public void SetActive(bool value)
		{
			if (activeSelfValue == value)
				return;
			bool was = activeInHierarchy;
			activeSelfValue = value;
			if (!was && activeInHierarchy)
				ActivateTree();
			else if (was && !activeInHierarchy)
				Engine.DeactivateTree(this);
		}

		internal void ActivateTree()
		{
			if (!activeInHierarchy)
				return;
			foreach (Component c in components.ToList())
				Engine.Activate(c);
			foreach (Transform child in transform.children.ToList())
				child.gameObject.ActivateTree();
		}

		internal Component AttachUninitialized(Type type)
		{
			if (type == typeof(RectTransform) && !(transform is RectTransform))
			{
				var rect = new RectTransform();
				rect.gameObjectValue = this;
				rect.CopyLocal(transform);
				rect.TakeHierarchyOf(transform);
				components[0] = rect;
				transform = rect;
				return rect;
			}
			if (typeof(Transform).IsAssignableFrom(type))
				return transform;
			var c = (Component)Activator.CreateInstance(type, true);
			c.gameObjectValue = this;
			components.Add(c);
			return c;
		}

		public Component AddComponent(Type type)
		{
			foreach (RequireComponent req in type.GetCustomAttributes(typeof(RequireComponent), true))
				foreach (Type needed in new[] { req.m_Type0, req.m_Type1, req.m_Type2 })
					if (needed != null && !needed.IsAbstract && GetComponent(needed) == null)
						AddComponent(needed);
			Component c = AttachUninitialized(type);
			if (activeInHierarchy)
				Engine.Activate(c);
			return c;
		}

		public T AddComponent<T>() where T : Component { return (T)AddComponent(typeof(T)); }

		public Component GetComponent(Type type) { return components.FirstOrDefault(c => !c.destroyed && type.IsInstanceOfType(c)); }

		public T GetComponent<T>() { return (T)(object)GetComponent(typeof(T)); }

		public Component GetComponent(string type) { return components.FirstOrDefault(c => c.GetType().Name == type); }

		public Component[] GetComponents(Type type) { return components.Where(c => !c.destroyed && type.IsInstanceOfType(c)).ToArray(); }

		public T[] GetComponents<T>() { return GetComponents(typeof(T)).Cast<T>().ToArray(); }

		public void GetComponents<T>(List<T> results) { results.Clear(); results.AddRange(GetComponents<T>()); }

		public T GetComponentInChildren<T>() { return GetComponentInChildren<T>(false); }

		public T GetComponentInChildren<T>(bool includeInactive) { return GetComponentsInChildren<T>(includeInactive).FirstOrDefault(); }

		public Component GetComponentInChildren(Type type) { return GetComponentsInChildren(type, false).FirstOrDefault(); }

		public Component GetComponentInChildren(Type type, bool includeInactive) { return GetComponentsInChildren(type, includeInactive).FirstOrDefault(); }

		public T[] GetComponentsInChildren<T>() { return GetComponentsInChildren<T>(false); }

		public T[] GetComponentsInChildren<T>(bool includeInactive) { return GetComponentsInChildren(typeof(T), includeInactive).Cast<T>().ToArray(); }

		public void GetComponentsInChildren<T>(bool includeInactive, List<T> results) { results.Clear(); results.AddRange(GetComponentsInChildren<T>(includeInactive)); }

		public Component[] GetComponentsInChildren(Type type, bool includeInactive)
		{
			var found = new List<Component>();
			Collect(this, type, includeInactive, found);
			return found.ToArray();
		}

		static void Collect(GameObject go, Type type, bool includeInactive, List<Component> found)
		{
			if (!includeInactive && !go.activeInHierarchy)
				return;
			found.AddRange(go.GetComponents(type));
			foreach (Transform child in go.transform.children)
				Collect(child.gameObject, type, includeInactive, found);
		}

		public T GetComponentInParent<T>() { return GetComponentsInParent<T>(false).FirstOrDefault(); }

		public Component GetComponentInParent(Type type) { return GetComponentsInParent(type, false).FirstOrDefault(); }

		public T[] GetComponentsInParent<T>(bool includeInactive) { return GetComponentsInParent(typeof(T), includeInactive).Cast<T>().ToArray(); }

		public Component[] GetComponentsInParent(Type type, bool includeInactive)
		{
			var found = new List<Component>();
			for (Transform t = transform; t != null; t = t.parent)
				if (includeInactive || t.gameObject.activeInHierarchy)
					found.AddRange(t.gameObject.GetComponents(type));
			return found.ToArray();
		}

		public void SendMessage(string methodName) { SendMessage(methodName, null, SendMessageOptions.RequireReceiver); }

		public void SendMessage(string methodName, object value) { SendMessage(methodName, value, SendMessageOptions.RequireReceiver); }

		public void SendMessage(string methodName, SendMessageOptions options) { SendMessage(methodName, null, options); }

		public void SendMessage(string methodName, object value, SendMessageOptions options)
		{
			bool received = false;
			foreach (Component c in components.OfType<MonoBehaviour>().ToList())
				received |= Engine.Message(c, methodName, value == null ? null : new[] { value });
			if (!received && options == SendMessageOptions.RequireReceiver)
				Debug.LogError("SendMessage " + methodName + " has no receiver!");
		}

		public bool CompareTag(string tag) { return this.tag == tag; }

		/// <summary>
		/// An undefined tag simply finds nothing here and returns null, whereas Unity throws for a
		/// tag that is not defined.
		/// </summary>
		public static GameObject FindGameObjectWithTag(string tag) { return Engine.AllGameObjects().FirstOrDefault(g => g.tag == tag && g.activeInHierarchy); }

		public static GameObject Find(string name)
		{
			if (name.Contains("/"))
				return Engine.AllGameObjects().Where(g => g.transform.parent == null && g.activeInHierarchy).Select(g => name.StartsWith("/") ? (g.name == name.Substring(1).Split('/')[0] ? g.transform.Find(string.Join("/", name.Substring(1).Split('/').Skip(1))) ?? (name.Substring(1).Contains("/") ? null : g.transform) : null) : g.transform.Find(name)).FirstOrDefault(t => t != null)?.gameObject;
			return Engine.AllGameObjects().FirstOrDefault(g => g.name == name && g.activeInHierarchy);
		}
	}

	public enum SendMessageOptions
	{
		RequireReceiver,
		DontRequireReceiver
	}
}
