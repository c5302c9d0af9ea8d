/*
 * A scene button that shows a cross-promotion only while its configured data is active. On Awake
 * it injects its dependencies, fetches the data for its serialized id and hides the whole object
 * if that data is inactive. Otherwise it hooks the click and moves the transform by the configured
 * offset. A click hides the tooltip and loads the popup scene, which is initialised with the same
 * id once loading completes.
 */
using PearlsPeril.Shared;
using PearlsPeril.Shared.Iso;
using Alsanor.MinMVC;
using Alsanor.UnityFramework;
using UnityEngine;
using Alsanor.Coroutines;

namespace PearlsPeril.XPromo
{
    public class XPromoIsoButton : ContextBehaviour
    {
        [Inject]
        public IXPromoService xpromoService;

        [Inject]
        public ISceneManager sceneManager;

        [Inject]
        public ITextureDownloadService textureDownloadService;

        [SerializeField]
        private FeatureIsoButton featureIsoButton;
        [SerializeField]
        private XPromoIsoTooltipConfig tooltipConfig;
        [SerializeField]
        private XPromoId xpromoId;

        public XPromoData ConfigData { get; private set; }

        private void Awake()
        {
            // Injection has to come first, because xpromoService is used on the next line.
            Context.Inject(this);
            this.ConfigData = this.xpromoService.GetData(this.xpromoId);
            bool isActive = this.ConfigData.IsActive;
            base.gameObject.SetActive(isActive);
            if (isActive)
            {
                this.featureIsoButton.onButtonClick.AddListener(new System.Action(this.HandleButtonClick));
                transform.Move(this.ConfigData.Offset);
            }
        }

        private void HandleButtonClick()
        {
            this.tooltipConfig.ShowTooltip(false);
            this.sceneManager.LoadScene<XPromoPopupRoot>(true, null, true).OnComplete += delegate(Wooroutine<XPromoPopupRoot> root)
            {
                root.ReturnValue.Init(this.xpromoId);
            };
        }
    }
}
