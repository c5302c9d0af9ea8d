namespace PearlsPeril.Shared
{
    /// <summary>
    /// Adds nothing to ABaseSceneRoot beyond its own type name, which appears in the breadcrumbs.
    /// </summary>
    public class UnlimitedEnergyStartedEndedPopupRoot : ABaseSceneRoot {}
}
