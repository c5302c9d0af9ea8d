namespace Alsanor.Tracking
{
    /// <summary>
    /// DEPRECIATED use Alsanor.UnityFramework.LifeCycle.ILifeCycle instead
    /// </summary>
    public interface ILifeCycleReceiver
    {
        void Awake();
        void Start();
        /// <summary>
        /// Elapsed time is passed in, not read by the implementer.
        /// </summary>
        void Update(float deltaTime);
        void OnApplicationPause(bool paused);
    }
}
