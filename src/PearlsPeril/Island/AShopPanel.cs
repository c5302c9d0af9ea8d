/*
 * Base class for shop panels. It passes toggle changes to a HandleToggleClicked hook and
 * full-screen events to an OnToggleFullscreen hook, and both hooks are empty here for subclasses
 * to fill. While enabled, the panel listens for full-screen changes, announces itself through
 * shopOpenedSignal and hides the info bubbles. OnDisable shows the info bubbles again.
 */
using UnityEngine;
using UnityEngine.Events;
using Alsanor.MinMVC;
using Alsanor.Signals;
using TMPro;
using PearlsPeril.Localization;
using UnityEngine.UI;
using PearlsPeril.Island.Tooltip;
using PearlsPeril.Shared;

namespace PearlsPeril.Island
{
    public abstract class AShopPanel : ABaseSceneRoot
    {
        // injected
        [Inject] public IScreenEventDispatcher screenEvents;
        [Inject] public IPanelInfoBubbleService panelInfoBubbleService;

        // ui
        [SerializeField] protected ToggleGroup toggleGroup;
        [SerializeField] protected Toggle[] toggles = new Toggle[] { };

        // signals
        public PPSignal shopOpenedSignal = new PPSignal();

        protected virtual void Start()
        {
            RegisterButtons();
        }

        private void RegisterButtons()
        {
            foreach (Toggle toggle in toggles)
            {
                Toggle localToggle = toggle;
                // The listener runs on every value change, whether the toggle turns on or off. So
                // switching toggles inside the group calls HandleToggleClicked both for the one
                // turned off and for the one turned on.
                toggle.onValueChanged.AddListener((isOn) =>
                {
                    HandleToggleClicked(localToggle);
                });
            }
        }

        protected virtual void OnToggleFullscreen(bool isFullscreen)
        {
        }

        protected override void OnEnable()
        {
            base.OnEnable();
            screenEvents.OnFullscreen.AddListener(OnToggleFullscreen);
            shopOpenedSignal.Dispatch();
            panelInfoBubbleService.HideAll();
        }

        protected override void OnDisable()
        {
            screenEvents.OnFullscreen.RemoveListener(OnToggleFullscreen);
            panelInfoBubbleService.ShowAll();
            base.OnDisable();
        }

        protected virtual void HandleToggleClicked(Toggle toggle)
        {
        }
    }
}
