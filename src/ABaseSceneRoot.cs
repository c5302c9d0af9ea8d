/// <summary>
/// Logs each enable, disable and destroy of a scene root as an error-analytics breadcrumb naming
/// the concrete subclass, the event and the real time since startup, then hands on to the base
/// lifecycle method. Breadcrumbs are skipped until OnEnable has run once.
/// </summary>
public abstract class ABaseSceneRoot : global::Alsanor.UnityFramework.ASceneRoot
{
    private bool enabledOnce;

    protected override void OnEnable()
    {
        // Set before AddBreadcrumb runs, so the OnEnable event itself is already logged.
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
        if (!enabledOnce)
        {
            return; // this excludes pre-loaded RootPrefabs
        }

        var message = string.Format(
            "[ASceneRoot] {0} -> {1} after {2} seconds",
            GetType().Name,
            eventName,
            PearlsPeril.Shared.PPAdapters.Time.RealtimeSinceStartup);

        Alsanor.Services.ErrorAnalytics.ErrorAnalytics.AddBreadcrumb(message);
    }
}
