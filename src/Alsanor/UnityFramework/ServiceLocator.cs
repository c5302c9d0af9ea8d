using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;
using Alsanor.Coroutines;

namespace Alsanor.UnityFramework {
    /// <summary>
    /// Maps each service type to one instance and tracks which types are waiting on which for the
    /// cycle walk.
    /// </summary>
    public class ServiceLocator {
        Dictionary<Type, IService> services = new Dictionary<Type, IService>();
        Dictionary<Type, List<KeyValuePair<Type, bool>>> awaiting = new Dictionary<Type, List<KeyValuePair<Type, bool>>>();
        #region Singleton

        static ServiceLocator _instance;
        public static ServiceLocator Instance {
            get {
                // Created lazily on first access; no locking is done.
                if (_instance == null) {
                    _instance = new ServiceLocator();
                }

                return _instance;
            }
        }

        #endregion

        #region Static interface

        /// <summary>
        /// Registers an instance of a service with the given type.
        /// If similarly typed service was already registered, it gets overwritten.
        /// </summary>
        /// <param name="service">Service instance to be registered.</param>
        public static T Register<T>(T service) where T : IService {
            return Instance.RegisterInternal(service);
        }

        /// <summary>
        /// Unregisters a previously registered service.
        /// </summary>
        public static void Unregister(IService service) {
            Instance.UnregisterInternal(service);
        }

        public static void UnregisterAll() {
            Instance.UnregisterAllInternal();
        }

        /// <summary>
        /// Retrieves an instance of a registered service based on the requested type.
        /// </summary>
        public static T Get<T>(bool hasToBeInitialized = true) where T : IService {
            return (T)Get(typeof(T), hasToBeInitialized);
        }

        public static IService Get(Type type, bool hasToBeInitialized = true) {
            return Instance.GetInternal(type, hasToBeInitialized);
        }

        /// <summary>
        /// Checks if a service of the given type is already registered.
        /// </summary>
        public static bool Has<T>(bool hasToBeInitialized = true) {
            return Has(typeof(T), hasToBeInitialized);
        }

        public static bool Has(Type type, bool hasToBeInitialized = true) {
            return Instance.HasInternal(type, hasToBeInitialized);
        }

        /// <summary>
        /// Waits until an array of services are all registered and returns them
        /// </summary>
        /// <returns>The an array with all instances of the services</returns>
        /// <param name="serviceTypes">An array of the service types that should be retrieved</param>
        /// <param name="hasToBeInitialized">Indicates whether the services have to be initialised as well</param>
        public static Wooroutine<IService[]> AwaitServices(Type[] serviceTypes, bool hasToBeInitialized = true) {
            return WooroutineRunner.StartWooroutine<IService[]>(Instance.AwaitServicesRoutine(serviceTypes, hasToBeInitialized));
        }

        /// <summary>
        /// Waits until a certain service is registered and then returns it
        /// </summary>
        /// <returns>The service.</returns>
        /// <param name="hasToBeInitialized">the waited for service has to be initialized</param>
        public static Wooroutine<T> AwaitService<T>(bool hasToBeInitialized = true) where T : IService {
            return WooroutineRunner.StartWooroutine<T>(Instance.AwaitServiceRoutine(typeof(T), hasToBeInitialized)
            );
        }

        public static Wooroutine<IService> AwaitService(Type serviceType, bool hasToBeInitialized = true) {
            return WooroutineRunner.StartWooroutine<IService>(Instance.AwaitServiceRoutine(serviceType, hasToBeInitialized)
            );
        }

        /// <summary>
        /// Inject the services that are marked with WaitForService Attribute and wait until it is initialized if desired
        /// </summary>
        /// <returns>A coroutine that terminates when all marked services are injected and maybe initialized as well</returns>
        /// <param name="obj">the object into which the services are injected</param>
        /// <param name="onComplete">Optional callback that is called, when all services are injected</param>
        public static Coroutine InjectServices(object obj, Action onComplete = null) {
            return WooroutineRunner.StartCoroutine(Instance.InjectServicesRoutine(obj, onComplete));
        }
        #endregion

        protected T RegisterInternal<T>(T service) where T : IService {
            // Keyed by the generic type argument, so registering as an interface stores it under
            // that interface type.
            services[typeof(T)] = service;
            return service;
        }

        public void UnregisterInternal(IService service) {
            // Removes every entry that holds this instance, whatever type it was registered under.
            foreach (Type key in services.Where(kvp => kvp.Value == service).Select(kvp => kvp.Key).ToList()) {
                services.Remove(key);
            }
        }

        public void UnregisterAllInternal() {
            services.Clear();
        }

        protected IService GetInternal(Type type, bool hasToBeInitialized) {
            if (HasInternal(type, hasToBeInitialized)) {
                return services[type];
            }

            Debug.LogWarning("[ServiceLocator] Type " + type + " is not registered or initialised!");
            return null;
        }

        protected bool HasInternal(Type type, bool hasToBeInitialized) {
            try {
                // With hasToBeInitialized false, registration alone is enough; an exception while
                // checking is logged and treated as not present.
                return (services.ContainsKey(type) && (!hasToBeInitialized || services[type].OnInitialisedSignal.WasDispatched));
            } catch (Exception e) {
                AlsanorDebug.LogError(e);
            }
            return false;
        }

        /// <summary>
        /// Waits until an array of services are all registered and returns them
        /// </summary>
        /// <returns>The an array with all instances of the services</returns>
        /// <param name="serviceTypes">An array of the service types that should be retrieved</param>
        /// <param name="hasToBeInitialized">Indicates whether the services have to be initialised as well</param>
        IEnumerator AwaitServicesRoutine(Type[] serviceTypes, bool hasToBeInitialized) {
            IService[] services = new IService[serviceTypes.Length];

            for (int i = 0; i < services.Length; i++) {
                // Services are awaited one after another in array order; the routine never ends
                // while any type stays unregistered.
                while (!HasInternal(serviceTypes[i], hasToBeInitialized)) {
                    yield return null;
                }
                services[i] = GetInternal(serviceTypes[i], hasToBeInitialized);
            }

            yield return services;
        }
        /// <summary>
        /// Inject the services that are marked with WaitForService Attribute and wait until it is initialized if desired
        /// </summary>
        /// <returns>A coroutine that terminates when all marked services are injected and maybe initialized as well</returns>
        /// <param name="injectInto">the object into which the services are injected</param>
        IEnumerator InjectServicesRoutine(object injectInto, Action onComplete) {
            Type injectIntoType = injectInto.GetType();
            FieldInfo[] fields = injectIntoType.GetFields(BindingFlags.Public |
                BindingFlags.NonPublic |
                BindingFlags.Instance);

            FieldInfo[] waitForServiceFields = fields
                .Where(f => typeof(IService).IsAssignableFrom(f.FieldType) && Attribute.IsDefined(f, typeof(WaitForService)))
                .ToArray();

            foreach (FieldInfo field in waitForServiceFields) {
                WaitForService waitForService = GetWaitForServiceAttribute(field);

                // Recorded so WalkAwaiting can find cycles.
                AddToAwaiting(injectIntoType, field.FieldType, waitForService.hasToBeInitialized);
                CheckCircularReference(injectIntoType, field);

                // Polls once per frame until the service exists and, if required, is initialized.
                while (!HasInternal(field.FieldType, waitForService.hasToBeInitialized)) {
                    yield return null;
                }

                field.SetValue(injectInto, GetInternal(field.FieldType, waitForService.hasToBeInitialized));

                RemoveFromAwaiting(injectIntoType, field.FieldType);
            }

            if (onComplete != null) {
                onComplete.Invoke();
            }
        }

        /// <summary>
        /// Waits until a certain service is registered and then returns it
        /// </summary>
        /// <returns>The service.</returns>
        /// <param name="hasToBeInitialized">the waited for service has to be initialized</param>
        IEnumerator AwaitServiceRoutine(Type serviceType, bool hasToBeInitialized) {
            // Waits for registration alone first, then awaits the init signal, instead of polling
            // for both at once.
            while (!HasInternal(serviceType, false)) {
                yield return null;
            }
            IService service = GetInternal(serviceType, false);
            if (hasToBeInitialized) {
                yield return service.OnInitialisedSignal.Await();
            }
            yield return service;
        }

        void CheckCircularReference(Type injectIntoType, FieldInfo field) {
            List<Type> circle = WalkAwaiting(injectIntoType, field.FieldType);

            if (circle != null) {
                string exceptionMessage = string.Format("Circular reference detected: Can't resolve {0}.{1} since {0} is also referenced by {2}",
                injectIntoType.Name, field.Name, circle.Select(c => c.Name).Aggregate((c1, c2) => c1 + "->" + c2));
                throw new Exception(exceptionMessage);
            }
        }

        /// <summary>
        /// Depth-first walk over the awaiting graph; a cycle counts only where the closing edge
        /// requires initialization.
        /// </summary>
        List<Type> WalkAwaiting(Type waitingType, Type awaitingType, List<Type> visitedNodes = null) {
            if (!awaiting.ContainsKey(awaitingType)) {
                return null;
            }

            visitedNodes = visitedNodes ?? new List<Type>();

            visitedNodes.Add(awaitingType);

            List<Type> unvisitedList = new List<Type>();
            foreach (KeyValuePair<Type, bool> keyValuePair in awaiting[awaitingType]) {
                if (waitingType == keyValuePair.Key && keyValuePair.Value) {
                    return visitedNodes;
                }
                // Visited and queued types are skipped so shared or looping edges are not walked
                // twice.
                if (!visitedNodes.Contains(keyValuePair.Key) && !unvisitedList.Contains(keyValuePair.Key)) {
                    unvisitedList.Add(keyValuePair.Key);
                }
            }

            foreach (Type unvisited in unvisitedList) {
                // A null result from one branch overwrites visitedNodes, so the next branch starts
                // a new visited list.
                visitedNodes = WalkAwaiting(waitingType, unvisited, visitedNodes);
                if (visitedNodes != null) {
                    return visitedNodes;
                }
            }

            return null;
        }

        WaitForService GetWaitForServiceAttribute(FieldInfo fieldInfo) {
            // Index 0 is safe because callers only pass fields already filtered by
            // Attribute.IsDefined.
            return (WaitForService)fieldInfo.GetCustomAttributes(typeof(WaitForService), true)[0];
        }

        void AddToAwaiting(Type waitingType, Type awaitingType, bool hasToBeInitialized) {
            if (!awaiting.ContainsKey(waitingType)) {
                awaiting[waitingType] = new List<KeyValuePair<Type, bool>>();
            }
            awaiting[waitingType].Add(new KeyValuePair<Type, bool>(awaitingType, hasToBeInitialized));
        }

        void RemoveFromAwaiting(Type waitingType, Type awaitingType) {
            if (awaiting.ContainsKey(waitingType)) {
                // Only the first entry for this type is removed, so duplicate waits need one
                // removal each.
                int index = awaiting[waitingType].FindIndex(kvp => kvp.Key == awaitingType);
                if (index > -1) {
                    awaiting[waitingType].RemoveAt(index);
                }
            }
        }
    }
}
