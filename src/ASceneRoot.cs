/*
 * Extends the framework scene root so that OnEnable, OnDisable and OnDestroy each leave an
 * error-analytics breadcrumb with the concrete type name and the real time since startup. Its
 * GoRoutine closes the loader screen when registeredFirst is set, then yields once.
 */
using System.Collections;
using PearlsPeril.Island;
using UnityEngine;
using Alsanor.Services.ErrorAnalytics;
using Alsanor.UnityFramework;
using Base = Alsanor.UnityFramework.ASceneRoot;

public abstract class ASceneRoot : Base
{
    protected bool enabledOnce;
    
    protected override void OnEnable()
    {
        // Set before the breadcrumb call so that the first enable is logged; OnDisable or
        // OnDestroy before any enable log nothing.
        enabledOnce = true;
        AddBreadcrumb("OnEnable");
        base.OnEnable();
    }

    protected override void OnDisable()
    {
        AddBreadcrumb("OnDisable");
        base.OnDisable();
    }

    protected override void OnDestroy()
    {
        AddBreadcrumb("OnDestroy");
        base.OnDestroy();
    }

    protected virtual void AddBreadcrumb(string eventName)
    {
        if (enabledOnce)
        {
            //Added this to get a timeline of scene root events
            string breadcrumb = $"[ASceneRoot] {GetType().Name} -> {eventName} after {Time.realtimeSinceStartup} seconds";
            ErrorAnalytics.AddBreadcrumb(breadcrumb);
        }
    }

    protected override IEnumerator GoRoutine() {
		if (registeredFirst)
		{
            LoaderSceneUIRoot loader = sceneManager.Get<LoaderSceneUIRoot>();
		    if ((bool) loader) loader.CloseScreen();
        }
        yield return null;
    }
}
