namespace Alsanor.Coroutines {

    /// <summary>
    /// These yields don't allow to notify the SynchronousCoroutineProcessor when they are finished.
    /// In consequence these Coroutines needs to be treated different. The SynchronousCoroutineProcessor
    /// checks after every frame if these coroutines are finished.
    /// </summary>
    public interface YieldSyncSupport {
        /// <summary>
        /// Checks if the coroutines vor which this YieldSyncSupport-instance is
        /// responsible for finished.
        /// </summary>
        /// <returns> true if finished else false. </returns>
        bool Probe();
    }
}
