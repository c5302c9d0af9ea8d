// Stand-in for the Unity engine: the base of every engine object, its lifetime and its copies.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.SceneManagement;
using System.Reflection;

namespace UnityEngine
{
	public class Object
	{
		static int nextId;
		readonly int instanceId = ++nextId;
		string objectName = "";
		internal bool destroyed;

		public string name
		{
			get { return this is Component c && (object)c.gameObject != null ? c.gameObject.name : objectName; }
			set { if (this is Component c && (object)c.gameObject != null) c.gameObject.name = value; else objectName = value; }
		}

		public HideFlags hideFlags { get; set; }

		public int GetInstanceID() { return instanceId; }

		public override int GetHashCode() { return instanceId; }

		public override bool Equals(object other) { return other is Object o ? this == o : other == null && destroyed; }

		public override string ToString() { return name + " (" + GetType().FullName + ")"; }

		public static bool operator ==(Object a, Object b)
		{
			bool aNull = (object)a == null || a.destroyed, bNull = (object)b == null || b.destroyed;
			if (aNull || bNull)
				return aNull && bNull;
			return ReferenceEquals(a, b);
		}

		public static bool operator !=(Object a, Object b) { return !(a == b); }

		public static implicit operator bool(Object o) { return o != null; }

		public static void Destroy(Object obj) { Destroy(obj, 0f); }

		public static void Destroy(Object obj, float t)
		{
			if (obj == null)
				return;
			if (t > 0f)
				Engine.Delay(t, () => Destroy(obj));
			else
				Engine.ScheduleDestroy(obj);
		}

		public static void DestroyImmediate(Object obj) { Engine.DestroyNow(obj); }

		/// <summary>
		/// The flag is ignored here and the object is always destroyed, unlike Unity, which refuses
		/// to destroy an asset unless the flag is true.
		/// </summary>
		public static void DestroyImmediate(Object obj, bool allowDestroyingAssets) { Engine.DestroyNow(obj); }

		public static void DontDestroyOnLoad(Object target)
		{
			GameObject go = target as GameObject ?? (target as Component)?.gameObject;
			if (go != null)
				go.transform.root.gameObject.scene = Scene.DontDestroyOnLoadScene;
		}

		public static T FindObjectOfType<T>() where T : Object { return FindObjectsOfType<T>().FirstOrDefault(); }

		public static Object FindObjectOfType(Type type) { return FindObjectsOfType(type).FirstOrDefault(); }

		public static T[] FindObjectsOfType<T>() where T : Object { return FindObjectsOfType(typeof(T)).Cast<T>().ToArray(); }

		public static Object[] FindObjectsOfType(Type type)
		{
			var found = new List<Object>();
			foreach (GameObject go in Engine.AllGameObjects())
			{
				if (!go.activeInHierarchy)
					continue;
				if (type.IsInstanceOfType(go))
					found.Add(go);
				found.AddRange(go.components.Where(c => type.IsInstanceOfType(c)));
			}
			return found.ToArray();
		}

		public static T Instantiate<T>(T original) where T : Object { return (T)Instantiate((Object)original, null, false); }

		public static T Instantiate<T>(T original, Transform parent) where T : Object { return (T)Instantiate((Object)original, parent, false); }

		public static T Instantiate<T>(T original, Transform parent, bool worldPositionStays) where T : Object { return (T)Instantiate((Object)original, parent, worldPositionStays); }

		public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object { return Instantiate(original, position, rotation, null); }

		public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation, Transform parent) where T : Object
		{
			T copy = (T)Instantiate((Object)original, parent, false);
			Transform t = (copy as GameObject)?.transform ?? (copy as Component)?.transform;
			if (t != null)
			{
				t.position = position;
				t.rotation = rotation;
			}
			return copy;
		}

		public static Object Instantiate(Object original) { return Instantiate(original, null, false); }

		public static Object Instantiate(Object original, Transform parent) { return Instantiate(original, parent, false); }

		/// <summary>
		/// The worldPositionStays argument is ignored here, and the copy always keeps the
		/// original's local values under the new parent, unlike Unity, which keeps the world
		/// placement when the argument is true.
		/// </summary>
		public static Object Instantiate(Object original, Transform parent, bool worldPositionStays)
		{
			if (original == null)
				throw new ArgumentException("The Object you want to instantiate is null.");
			GameObject sourceGo = original as GameObject ?? (original as Component)?.gameObject;
			if (sourceGo == null)
			{
				var map = new Dictionary<object, object>();
				Object single = (Object)Activator.CreateInstance(original.GetType(), true);
				single.name = original.name + "(Clone)";
				map[original] = single;
				Cloner.CopyFields(original, single, map);
				return single;
			}
			GameObject copy = Cloner.CloneHierarchy(sourceGo, parent);
			copy.name = sourceGo.name + "(Clone)";
			copy.ActivateTree();
			if (original is Component comp)
				return copy.components[sourceGo.components.IndexOf(comp)];
			return copy;
		}
	}

	static class Cloner
	{
		internal static GameObject CloneHierarchy(GameObject source, Transform parent)
		{
			var map = new Dictionary<object, object>();
			GameObject copy = CloneShell(source, parent, map);
			foreach (KeyValuePair<object, object> pair in map.ToList())
				if (pair.Key is Component c)
					CopyFields(c, pair.Value, map);
			return copy;
		}

		static GameObject CloneShell(GameObject source, Transform parent, Dictionary<object, object> map)
		{
			var copy = new GameObject(source.name, source.transform is RectTransform, false);
			copy.activeSelfValue = source.activeSelf;
			copy.tag = source.tag;
			copy.layer = source.layer;
			map[source] = copy;
			map[source.transform] = copy.transform;
			copy.transform.CopyLocal(source.transform);
			copy.transform.SetParent(parent, false);
			foreach (Component c in source.components)
			{
				if (c is Transform)
					continue;
				Component cc = copy.AttachUninitialized(c.GetType());
				if (c is Behaviour b)
					((Behaviour)cc).enabledValue = b.enabled;
				map[c] = cc;
			}
			foreach (Transform child in source.transform.children.ToList())
				CloneShell(child.gameObject, copy.transform, map);
			return copy;
		}

		internal static void CopyFields(object from, object to, Dictionary<object, object> map)
		{
			for (Type t = from.GetType(); t != null && t != typeof(Object) && t != typeof(object); t = t.BaseType)
			{
				if (t.Assembly == typeof(Object).Assembly && t.Namespace == "UnityEngine" && (t == typeof(Component) || t == typeof(Behaviour) || t == typeof(MonoBehaviour) || t == typeof(Transform)))
					continue;
				foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
				{
					if (f.IsInitOnly || f.IsNotSerialized || !(f.IsPublic || f.IsDefined(typeof(SerializeField), false) || t.Assembly == typeof(Object).Assembly))
						continue;
					// A field of a class Unity does not serialize (no [Serializable], such as a signal) keeps the copy's own value.
					Type type = f.FieldType;
					if (t.Assembly != typeof(Object).Assembly && type.IsClass && type != typeof(string) && !type.IsArray && !typeof(Object).IsAssignableFrom(type)
						&& !(type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>)) && !type.IsDefined(typeof(SerializableAttribute), false))
						continue;
					f.SetValue(to, CopyValue(f.GetValue(from), map, 0));
				}
			}
		}

		static object CopyValue(object value, Dictionary<object, object> map, int depth)
		{
			if (value == null)
				return null;
			if (value is Object o)
				return map.TryGetValue(o, out object mapped) ? mapped : o;
			Type type = value.GetType();
			if (type.IsPrimitive || type.IsEnum || value is string || depth > 8)
				return value;
			if (value is Array array)
			{
				Array arrayCopy = Array.CreateInstance(type.GetElementType(), array.Length);
				for (int i = 0; i < array.Length; i++)
					arrayCopy.SetValue(CopyValue(array.GetValue(i), map, depth + 1), i);
				return arrayCopy;
			}
			if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>))
			{
				var list = (IList)Activator.CreateInstance(type);
				foreach (object item in (IList)value)
					list.Add(CopyValue(item, map, depth + 1));
				return list;
			}
			if (type.IsDefined(typeof(SerializableAttribute), false) && !type.IsValueType && type.GetConstructor(Type.EmptyTypes) != null && !(value is Delegate))
			{
				object copy = Activator.CreateInstance(type);
				for (Type t = type; t != null && t != typeof(object); t = t.BaseType)
					foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
						if (!f.IsInitOnly)
							f.SetValue(copy, CopyValue(f.GetValue(value), map, depth + 1));
				return copy;
			}
			return value;
		}
	}
}
