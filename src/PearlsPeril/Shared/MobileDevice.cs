namespace PearlsPeril.Shared
{
    using UnityEngine;
    using Alsanor.Services.ErrorAnalytics;

    /// <summary>
    /// Classifies the screen through Unity's Screen: Resolution picks sd or hd by width, and
    /// IsLargeDevice divides the pixel diagonal by a DPI that is read once and then cached.
    /// </summary>
    public class MobileDevice : IDevice
    {
        private const float LARGE_DEVICE_DIAGONAL_THRESHOLD_INCHES = 6.8f;

        private float? deviceDPI;

        public string Resolution
        {
            get
            {
                // Example: a width of 1200 gives sd, and 1201 gives hd.
                return Screen.width <= 1200 ? "sd" : "hd";
            }
        }

        private float DeviceDPI
        {
            get
            {
                if (!deviceDPI.HasValue)
                {
                    deviceDPI = Screen.dpi;
                    // Unity reports a dpi of 0 when it is unknown. Using 1 instead makes the
                    // diagonal in inches equal the pixel count, so the device counts as large.
                    if (deviceDPI == 0 && deviceDPI != null)
                    {
                        Log.Warning("Screen.dpi returned zero. Assuming large device.", SystemInfo.deviceModel);
                        deviceDPI = 1.0f;
                    }
                }
                return deviceDPI.Value;
            }
        }

        /// <summary>
        /// Returns true if the screen diagonal in inches reaches LARGE_DEVICE_DIAGONAL_THRESHOLD_INCHES
        /// </summary>
        public bool IsLargeDevice()
        {
            var w = Screen.width;
            var h = Screen.height;
            // Example: 1080x1920 gives about 2203 pixels; at 400 dpi that is about 5.5 inches,
            // below 6.8, so the device is not large.
            var diagPixels = Mathf.Sqrt((w * w) + (h * h));

            var diagInches = diagPixels / this.DeviceDPI;

            return diagInches >= LARGE_DEVICE_DIAGONAL_THRESHOLD_INCHES;
        }
    }
}
