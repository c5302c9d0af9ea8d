using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;

namespace Alsanor.MinMVC
{
	/// <summary>
	/// The dependency container. Classes are registered under a key type and built on first
	/// request, one instance per class shared by every key that names it, unless registered with
	/// NoCache. A new object gets its [Inject] fields and properties filled, then its
	/// [PostInjection] methods called, base class first. A key that is neither registered nor
	/// the context itself is looked up among the registered instances and classes that fit it.
	/// </summary>
	public class Context : IContext
	{
		private const BindingFlags MEMBERS = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;

		private sealed class Registration
		{
			public Type type;
			public RegisterFlags flags;
		}

		private readonly ContextFlags flags;
		private readonly Dictionary<Type, object> instances = new Dictionary<Type, object>();
		private readonly Dictionary<Type, Registration> classes = new Dictionary<Type, Registration>();
		private readonly Dictionary<Type, object> singletons = new Dictionary<Type, object>();
		private readonly HashSet<object> injectedInstances = new HashSet<object>(ReferenceEqualityComparer.Instance);

		public Context(ContextFlags flags)
		{
			this.flags = flags;
		}

		/// <summary>
		/// The game's first context, or this one when none was added.
		/// </summary>
		public IContext Root
		{
			get { return PPContext.Root ?? this; }
		}

		public void RegisterClass<T>(RegisterFlags registerFlags = RegisterFlags.None)
		{
			Register(typeof(T), typeof(T), registerFlags);
		}

		public void RegisterClass<TInterface, TClass>(RegisterFlags registerFlags = RegisterFlags.None) where TClass : TInterface
		{
			Register(typeof(TInterface), typeof(TClass), registerFlags);
		}

		public void RegisterInstance<T>(T instance)
		{
			classes.Remove(typeof(T));
			instances[typeof(T)] = instance;
		}

		public T Get<T>(object requester = null)
		{
			return (T)Get(typeof(T), requester);
		}

		public bool Has<T>()
		{
			return FindInstance(typeof(T)) != null || FindClass(typeof(T)) != null;
		}

		/// <summary>
		/// Builds a new instance each time, of the class registered under T or else of T itself.
		/// </summary>
		public T Create<T>()
		{
			Registration registration;
			return (T)Build(classes.TryGetValue(typeof(T), out registration) ? registration.type : typeof(T));
		}

		public void Inject(object target)
		{
			foreach (var type in BaseFirst(target.GetType()))
			{
				foreach (var field in type.GetFields(MEMBERS).Where(f => f.IsDefined(typeof(InjectAttribute), true)))
				{
					field.SetValue(target, Get(field.FieldType, target));
				}
				foreach (var property in type.GetProperties(MEMBERS).Where(p => p.IsDefined(typeof(InjectAttribute), true)))
				{
					property.SetValue(target, Get(property.PropertyType, target));
				}
			}
			CallMarked(target, typeof(PostInjectionAttribute));
		}

		public void Inject<T>(T target)
		{
			Inject((object)target);
		}

		/// <summary>
		/// Calls the [Cleanup] methods of every object the context holds.
		/// </summary>
		public void CleanUp()
		{
			foreach (var held in instances.Values.Concat(singletons.Values).Where(o => o != null).Distinct().ToList())
			{
				CallMarked(held, typeof(Cleanup));
			}
		}

		private void Register(Type key, Type type, RegisterFlags registerFlags)
		{
			instances.Remove(key);
			classes[key] = new Registration { type = type, flags = registerFlags };
		}

		private object Get(Type key, object requester)
		{
			var instance = FindInstance(key);
			if (instance != null)
			{
				// A registered instance gets its own [Inject] members on its first request, once every
				// registration it may need has been made.
				if (injectedInstances.Add(instance))
				{
					Inject(instance);
				}
				return instance;
			}
			var registration = FindClass(key);
			if (registration != null)
			{
				return (registration.flags & RegisterFlags.NoCache) != 0 ? Build(registration.type) : Singleton(registration.type);
			}
			if ((flags & ContextFlags.Exception) != 0)
			{
				throw new InvalidOperationException("Context: nothing is registered for " + key + (requester == null ? "" : ", asked for by " + requester.GetType()));
			}
			return null;
		}

		private object FindInstance(Type key)
		{
			object instance;
			if (instances.TryGetValue(key, out instance))
			{
				return instance;
			}
			if (key.IsInstanceOfType(this))
			{
				return this;
			}
			return classes.ContainsKey(key) ? null : instances.Values.FirstOrDefault(key.IsInstanceOfType);
		}

		private Registration FindClass(Type key)
		{
			Registration registration;
			if (classes.TryGetValue(key, out registration))
			{
				return registration;
			}
			return classes.Values.FirstOrDefault(r => r.type == key) ?? classes.Values.FirstOrDefault(r => key.IsAssignableFrom(r.type));
		}

		/// <summary>
		/// The instance is cached before it is injected, so two classes that inject each other
		/// both resolve.
		/// </summary>
		private object Singleton(Type type)
		{
			object instance;
			if (!singletons.TryGetValue(type, out instance))
			{
				instance = Construct(type);
				singletons[type] = instance;
				Inject(instance);
			}
			return instance;
		}

		private object Build(Type type)
		{
			var instance = Construct(type);
			Inject(instance);
			return instance;
		}

		/// <summary>
		/// A behaviour class gets its own object that survives scene loads.
		/// </summary>
		private static object Construct(Type type)
		{
			if (typeof(Component).IsAssignableFrom(type))
			{
				var holder = new GameObject(type.Name);
				UnityEngine.Object.DontDestroyOnLoad(holder);
				return holder.AddComponent(type);
			}
			return Activator.CreateInstance(type, true);
		}

		private static Stack<Type> BaseFirst(Type type)
		{
			var types = new Stack<Type>();
			for (; type != null; type = type.BaseType)
			{
				types.Push(type);
			}
			return types;
		}

		/// <summary>
		/// Base class methods come first; a method overridden along the way is called once.
		/// </summary>
		private static void CallMarked(object target, Type attribute)
		{
			var called = new HashSet<MethodInfo>();
			foreach (var type in BaseFirst(target.GetType()))
			{
				foreach (var method in type.GetMethods(MEMBERS).Where(m => m.IsDefined(attribute, true)))
				{
					if (called.Add(method.GetBaseDefinition()))
					{
						method.Invoke(target, BindingFlags.DoNotWrapExceptions, null, null, null);
					}
				}
			}
		}
	}
}
