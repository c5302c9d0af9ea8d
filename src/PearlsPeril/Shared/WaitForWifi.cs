namespace PearlsPeril.Shared
{
    using UnityEngine;

    /// <summary>
    /// Suspends a coroutine until the device reaches the network over a local area connection, or
    /// until an optional timeout in realtime seconds has passed, after which TimedOut stays true.
    /// </summary>
    public class WaitForWifi : CustomYieldInstruction
    {
        public static bool WifiAvailable { get { return Application.internetReachability == NetworkReachability.ReachableViaLocalAreaNetwork; } }
        public bool TimedOut { get; private set; }

        float startTime;
        float timeOut;

        /// <summary>
        /// A timeout of zero or below, such as the default -1, waits with no limit.
        /// </summary>
        public WaitForWifi(float timeOut = -1)
        {
            startTime = Time.realtimeSinceStartup;
            this.timeOut = timeOut;
        }

        public override bool keepWaiting
        {
            get
            {
                // Example: a timeout of 10 created at second 5 sets TimedOut once realtime passes
                // 15.
                if (timeOut > 0 && Time.realtimeSinceStartup - startTime > timeOut)
                    TimedOut = true;
                return !WifiAvailable && !TimedOut;
            }
        }
    }
}
