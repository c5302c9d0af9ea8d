/*
 * Provides the base scene roots: ARoot as a context behaviour, and AParamSceneRoot, which injects
 * its dependencies on Awake, records lifecycle breadcrumbs to ErrorAnalytics, and unregisters
 * itself from the scene manager when destroyed. The scene manager calls SetupData and then
 * InitSceneRoutine on a loaded root; both are empty virtual hooks here.
 */
using UnityEngine;
using Alsanor.MinMVC;
using PearlsPeril.Shared;
using PearlsPeril.SceneFramework;
using System.Collections;
using Alsanor.Coroutines;
using Alsanor.Services.ErrorAnalytics;

namespace PearlsPeril.SceneFramework
{
    public abstract class ARoot : ContextBehaviour
    {
    }

    public abstract class AParamSceneRoot<TParams> : ARoot, IParamSceneRoot<TParams> where TParams : AParam
    {
        [Inject]
        public IPearlSceneManager pearlSceneManager;
        /// <summary>
        /// Set on the first OnEnable. Until then AddBreadcrumb records nothing, so an OnDisable or
        /// OnDestroy before any enable leaves no breadcrumb.
        /// </summary>
        bool enabledOnce = false;

        protected virtual void Awake()
        {
            Context.Inject(this);
        }

        protected virtual void OnEnable()
        {
            enabledOnce = true;
            AddBreadcrumb("OnEnable");
        }
        protected virtual void OnDisable()
        {
            AddBreadcrumb("OnDisable");
        }
        protected virtual void OnDestroy()
        {
            AddBreadcrumb("OnDestroy");
            // Skipped when pearlSceneManager was not injected. Unregister removes the entry only
            // if it still holds this instance.
            if (pearlSceneManager != null)
            {
                pearlSceneManager.Unregister(this);
            }
        }

        protected virtual void AddBreadcrumb(string eventName)
        {
            if (enabledOnce)
            {
                var breadcrumb = $"[ASceneRoot] {GetType().Name} -> { eventName} after { PPAdapters.Time.RealtimeSinceStartup} seconds";
                ErrorAnalytics.AddBreadcrumb(breadcrumb);
            }
        }

        public virtual void SetupData(TParams parameters)
        {
        }

        public virtual IEnumerator InitSceneRoutine()
        {
            yield break;
        }

        /// <summary>
        /// The scene name is derived from the concrete type name, so it matches the name the
        /// manager used when loading this root.
        /// </summary>
        public void UnloadScene()
        {
            pearlSceneManager.Unload<TParams>(GetType());
        }

        T IParamSceneRoot<TParams>.GetComponentInChildren<T>()
        {
            return GetComponentInChildren<T>();
        }
    }
}
