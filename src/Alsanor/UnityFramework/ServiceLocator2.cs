/*
 * Keeps one service instance per registration type and hands it out, optionally only after the
 * service's OnInitialisedSignal has been dispatched. Direct lookups log a warning and return null
 * when a service is unavailable, while the Await routines poll every frame until services appear.
 * InjectServices fills an object's fields marked WaitForService one at a time. While it waits, the
 * awaiting graph records which type waits on which service, so a wait cycle raises an exception
 * instead of stalling forever.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;
using Alsanor.Coroutines;

namespace Alsanor.UnityFramework
{
	public class ServiceLocator2
	{
		private static ServiceLocator2 _instance;
		/// <summary>
		/// Keyed by the generic type used at registration, not the runtime type, so a service
		/// registered with Register&lt;IFoo, Foo&gt;() is found by Get&lt;IFoo&gt;() but not by
		/// Get&lt;Foo&gt;().
		/// </summary>
		private Dictionary<Type, IService> services = new Dictionary<Type, IService>();
		/// <summary>
		/// Wait graph that maps each injecting type to the service types its fields are still
		/// waiting for, each paired with whether that field requires initialisation.
		/// </summary>
		private Dictionary<Type, List<KeyValuePair<Type, bool>>> awaiting = new Dictionary<Type, List<KeyValuePair<Type, bool>>>();
		
		public static ServiceLocator2 Instance {
			get {
				if (_instance == null) {
					_instance = new ServiceLocator2();
				}
				return _instance;
			}
		}
		
		public static T Register<T>() where T : IService, new()
		{
			var service = new T();
			return Register(service);
		}
		
		/// <summary>
		/// Creates a TClass but registers it under TInterface.
		/// </summary>
		public static TInterface Register<TInterface, TClass>() where TInterface:IService where TClass: TInterface, new()
		{
			TInterface service = new TClass();
			return Register(service);
		}
		
		public static T Register<T>(T service) where T : IService
		{
			return Instance.RegisterInternal(service);
		}
		
		public static void Unregister(IService service)
		{
			Instance.UnregisterInternal(service);
		}
		
		public static void UnregisterAll()
		{
			Instance.UnregisterAllInternal();
		}

		public static T Get<T>(bool hasToBeInitialized = true) where T : IService
		{
			return (T)Get(typeof(T), hasToBeInitialized);
		}

		public static IService Get(Type type, bool hasToBeInitialized = true)
		{
			return Instance.GetInternal(type, hasToBeInitialized);
		}

		public static bool Has<T>(bool hasToBeInitialized = true)
		{
			return Has(typeof(T), hasToBeInitialized);
		}

		public static bool Has(Type type, bool hasToBeInitialized = true)
		{
			return Instance.HasInternal(type, hasToBeInitialized);
		}

		public static Wooroutine<IService[]> AwaitServices(Type[] serviceTypes, bool hasToBeInitialized = true)
		{
			return Instance.AwaitServicesRoutine(serviceTypes, hasToBeInitialized).StartWooroutine<IService[]>();
		}

		public static Wooroutine<T> AwaitService<T>(bool hasToBeInitialized = true) where T : IService
		{
			return Instance.AwaitServiceRoutine(typeof(T), hasToBeInitialized).StartWooroutine<T>();
		}

		public static Wooroutine<IService> AwaitService(Type serviceType, bool hasToBeInitialized = true)
		{
			return Instance.AwaitServiceRoutine(serviceType, hasToBeInitialized).StartWooroutine<IService>();
		}

		public static Coroutine InjectServices(object obj, Action onComplete = null)
		{
			return Instance.InjectServicesRoutine(obj, onComplete).StartCoroutine();
		}
		
		protected T RegisterInternal<T>(T service) where T : IService
		{
			// Registering again under the same type replaces the earlier service without notice.
			services[typeof(T)] = service;
			return service;
		}
		
		public void UnregisterInternal(IService service)
		{
			// Removes every key that holds this exact instance, so a service registered under
			// several types disappears from all of them; the keys are copied to a list first
			// because the dictionary cannot change while it is being enumerated.
			foreach (var key in services.Where(kvp => ReferenceEquals(kvp.Value, service)).Select(kvp => kvp.Key).ToList())
			{
				services.Remove(key);
			}
		}
		
		public void UnregisterAllInternal()
		{
			// Only services are cleared; the awaiting graph keeps the entries of injections still
			// in progress.
			services.Clear();
		}

		protected IService GetInternal(Type type, bool hasToBeInitialized)
		{
			if (HasInternal(type, hasToBeInitialized))
			{
				return services[type];
			}

			Debug.LogWarning("[ServiceLocator] Type " + type + " is not registered or initialised!");
			return null;
		}

		protected bool HasInternal(Type type, bool hasToBeInitialized)
		{
			try
			{
				// With hasToBeInitialized false, registration alone is enough; any exception
				// raised by the check is logged and reported as not available.
				return services.ContainsKey(type) && (!hasToBeInitialized || services[type].OnInitialisedSignal.WasDispatched);
			}
			catch (Exception e)
			{
				AlsanorDebug.LogError(e);
			}
			return false;
		}

		private IEnumerator AwaitServicesRoutine(Type[] serviceTypes, bool hasToBeInitialized)
		{
			var services = new IService[serviceTypes.Length];
			// Services are awaited in array order, so the result lines up index by index with
			// serviceTypes, and a missing early type delays all later ones.
			for (var i = 0; i < services.Length; i++)
			{
				while (!HasInternal(serviceTypes[i], hasToBeInitialized))
				{
					yield return null;
				}
				services[i] = GetInternal(serviceTypes[i], hasToBeInitialized);
			}
			yield return services;
		}

		private IEnumerator InjectServicesRoutine(object injectInto, Action onComplete)
		{
			var injectIntoType = injectInto.GetType();
			// Returns instance fields of any visibility; GetFields does not return private fields
			// declared on base classes.
			var fields = injectIntoType.GetFields(BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Public);
			var waitForServiceFields = fields
				.Where(f => typeof(IService).IsAssignableFrom(f.FieldType) && Attribute.IsDefined(f, typeof(WaitForService)))
				.ToArray();
			foreach (var field in waitForServiceFields)
			{
				var waitForService = GetWaitForServiceAttribute(field);
				// The edge is recorded before the cycle check so the check sees this wait; each
				// field then blocks the next until its own service is available.
				AddToAwaiting(injectIntoType, field.FieldType, waitForService.hasToBeInitialized);
				CheckCircularReference(injectIntoType, field);
				while (!HasInternal(field.FieldType, waitForService.hasToBeInitialized))
				{
					yield return null;
				}
				field.SetValue(injectInto, GetInternal(field.FieldType, waitForService.hasToBeInitialized));
				// Removing the edge once the field is set means a finished wait no longer counts
				// toward cycle detection.
				RemoveFromAwaiting(injectIntoType, field.FieldType);
			}

			// An exception thrown earlier, such as a detected cycle, ends the routine before this
			// callback runs.
			if (onComplete != null)
			{
				onComplete();
			}
		}

		private IEnumerator AwaitServiceRoutine(Type serviceType, bool hasToBeInitialized)
		{
			// Waits for registration only; if initialisation is required, it then awaits the
			// signal itself rather than polling WasDispatched every frame.
			while (!HasInternal(serviceType, false))
			{
				yield return null;
			}

			var service = GetInternal(serviceType, false);

			if (hasToBeInitialized)
			{
				yield return service.OnInitialisedSignal.Await();
			}

			yield return service;
		}

		private void CheckCircularReference(Type injectIntoType, FieldInfo field)
		{
			// For example, if A starts waiting for B while B already waits for A with
			// initialisation required, the walk from B finds A and returns [B], producing "Can't
			// resolve A.field since A is also referenced by B".
			var circularReference = WalkAwaiting(injectIntoType, field.FieldType);
			if (circularReference != null)
			{
				var errorString = string.Format(
					"Circular reference detected: Can't resolve {0}.{1} " +
					"since {0} is also referenced by {2}",
					injectIntoType.Name,
					field.Name,
					circularReference.Select(c => c.Name).Aggregate((c1, c2) => c1 + "->" + c2));
				throw new Exception(errorString);
			}
		}

		/// <summary>
		/// Recursive search for an occurence of waitingType in the caller graph
		/// </summary>
		/// <param name="waitingType"></param>
		/// <param name="awaitingType"></param>
		/// <returns>List of types of node path or <c>null</c> if there is no path</returns>
		private List<Type> WalkAwaiting(Type waitingType, Type awaitingType, List<Type> visitedNodes = null)
		{
			if (!awaiting.ContainsKey(awaitingType))
			{
				return null;
			}
			visitedNodes = visitedNodes ?? new List<Type>();
			visitedNodes.Add(awaitingType);
			//getting outgoing Edges;  collect successor states
			var successorStates = new List<Type>();
			foreach (var awaitingTypeDependency in awaiting[awaitingType])
			{
				// A match counts only on an edge that requires initialisation; edges without that
				// flag are still followed as successors.
				if (waitingType == awaitingTypeDependency.Key && awaitingTypeDependency.Value)
				{
					return visitedNodes;
				}
				// Types already on the visited list, and duplicates among this node's edges, are
				// not queued again.
				if (!visitedNodes.Contains(awaitingTypeDependency.Key) &&
				    !successorStates.Contains(awaitingTypeDependency.Key))
				{
					successorStates.Add(awaitingTypeDependency.Key);
				}
			}
			foreach (var successorState in successorStates)
			{
				visitedNodes = WalkAwaiting(waitingType, successorState, visitedNodes);
				if (visitedNodes != null)
				{
					return visitedNodes;
				}
			}
			return null;
		}

		private WaitForService GetWaitForServiceAttribute(FieldInfo fieldInfo)
		{
			// The field was already filtered with Attribute.IsDefined, so at least one attribute
			// exists at index 0.
			return (WaitForService)fieldInfo.GetCustomAttributes(typeof(WaitForService), true)[0];
		}

		private void AddToAwaiting(Type waitingType, Type awaitingType, bool hasToBeInitialized)
		{
			if (!awaiting.ContainsKey(waitingType))
			{
				awaiting[waitingType] = new List<KeyValuePair<Type, bool>>();
			}
			awaiting[waitingType].Add(new KeyValuePair<Type, bool>(awaitingType, hasToBeInitialized));
		}

		private void RemoveFromAwaiting(Type waitingType, Type awaitingType)
		{
			if (awaiting.ContainsKey(waitingType))
			{
				// Removes only the first matching edge, which pairs with one AddToAwaiting call
				// when several objects of the same type inject at once.
				var indexKVP = awaiting[waitingType].FindIndex(kvp => kvp.Key == awaitingType);
				if (indexKVP > -1)
				{
					awaiting[waitingType].RemoveAt(indexKVP);
				}
			}
		}
	}
}
