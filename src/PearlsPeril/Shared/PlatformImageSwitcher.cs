/*
 * Enables the Image that matches the platform value and disables the other. Because platform is
 * set to Android here, the Android image shows and the iOS image is hidden; either field may be
 * left unassigned.
 */
using Alsanor.Services.ErrorAnalytics.Payload.Information.Sbs;
using UnityEngine;
using UnityEngine.UI;

namespace PearlsPeril.Shared
{
    public class PlatformImageSwitcher : MonoBehaviour
    {
        [SerializeField]
        private Image iOSImage;

        [SerializeField]
        private Image androidImage;

        protected void Awake()
        {
            Platform platform = Platform.Android;

            if (iOSImage != null)
            {
                iOSImage.enabled = (platform == Platform.IOS);
            }

            if (androidImage != null)
            {
                androidImage.enabled = (platform == Platform.Android);
            }
        }
    }
}
