using Alsanor.Services.Tracking.Parameters;

namespace PearlsPeril.Shared
{
    public interface ISessionTracker
    {
        // return a fixed snapshot of the session parameter values to use in tracking calls
        IParameterProvider SessionParameterProvider { get; }
        
        /// <summary>
        /// Call Init before reading SessionParameterProvider.
        /// </summary>
        void Init();
    }
}
