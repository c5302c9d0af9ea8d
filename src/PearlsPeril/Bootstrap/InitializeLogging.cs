using Alsanor.MinMVC;
using PearlsPeril.Logging;

namespace PearlsPeril.Bootstrap {
    
    /// <summary>
    /// This context is intended to setup the DI required for logging.
    /// </summary>
    public class InitializeLogging {
        
        /// <summary>
        /// The DI context to which this instance belongs.
        /// </summary>
        [Inject]
        public IContext context;

        /// <summary>
        /// Logging service.
        /// </summary>
        [Inject]
        public ILogs logs;
    }
}
