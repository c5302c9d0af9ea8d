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

        /// <summary>
        /// Production logs warnings and errors only; every other environment logs everything.
        /// Injected ILog fields then receive the game's logger.
        /// </summary>
        public void Execute(string sbsEnvironment) {
            logs.Config.LogLevel = sbsEnvironment == Environment.SBSEnvironment.Production ? LogLevel.Warn : LogLevel.Trace;
            context.RegisterInstance<ILog>(logs.Get("Game"));
        }
    }
}
