/*
 * Supplies the popup tween settings, loading the PopupTweenConfig asset through the injected
 * resources on first use and caching it. Unity's object test also reloads it if the cached asset
 * was destroyed.
 */
using Alsanor.MinMVC;
using Alsanor.UguiExtensions.UnityResources;

namespace PearlsPeril.Shared {
    public class PopupConfiguration : IPopupConfiguration {
        [Inject] public IUnityResources resources;

        private PopupTweenConfig tweenConfig;

        public PopupTweenConfig TweenConfig {
            get {
                if (!tweenConfig) {
                    tweenConfig = resources.Load<PopupTweenConfig>("PopupTweenConfig");
                }
                return tweenConfig;
            }
        }
    }
}
