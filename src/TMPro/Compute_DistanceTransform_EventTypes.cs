using System;


namespace TMPro
{
    /// <summary>
    /// Enum containing different event types
    /// </summary>
    public enum Compute_DistanceTransform_EventTypes
    {
        /// <summary>
        /// Progress states reported while a distance field is generated.
        /// </summary>
        Processing,
        Completed
    }
}
