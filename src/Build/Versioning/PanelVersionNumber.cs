/*
 * Shows a build label with version, environment, bundled-content resolution and frame rate, or
 * removes its own GameObject in production on platforms other than tvOS. While shown, it redraws
 * whenever Framerate.changeSignal fires, and OnDestroy unsubscribes that same handler.
 */
using PearlsPeril.Shared;
using UnityEngine;
using UnityEngine.UI;
using Alsanor.Common;

namespace Build.Versioning {

    public class PanelVersionNumber : ContextBehaviour
    {
        [SerializeField] Text labelVersionNumber;

        string sbsEnvironment;

        void Start()
        {
            sbsEnvironment = Context.Get<PearlsPeril.Environment.IEnvironment>().Config.sbsEnvironment;

            // The label shows outside production and on tvOS builds even in production.
            bool isProduction = sbsEnvironment == "production";
            bool isTv = Application.platform == RuntimePlatform.tvOS;

            if ( !isProduction || isTv ) {
                UpdateVersionNumber( Application.targetFrameRate );
                Framerate.changeSignal.AddListener( UpdateVersionNumber );
            }
            else {
                Destroy( gameObject );
            }
        }

        void OnDestroy()
        {
            Framerate.changeSignal.RemoveListener( UpdateVersionNumber );
        }

        void UpdateVersionNumber( int frameRate )
        {
            // Example: version 1.2.3, environment staging and resolution HD give "1.2.3-staging-hd
            // | FPS: 60".
            labelVersionNumber.text = $"{BuildVersion.Instance}-{sbsEnvironment}-{BuildInfo.Instance.resolutionOfBundledContent.ToLower()} | FPS: {frameRate}";
        }
    }
}
