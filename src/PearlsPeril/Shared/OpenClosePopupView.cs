/*
 * Drives a popup's open and close animations and decides what happens once the popup is closed.
 * Enabling the object plays the open tween from the injected configuration. The close button, the
 * background button and the extra buttons all play the close tween, then destroy the popup, unload
 * its scene or just deactivate it. Start wires the buttons and sets the target object, so clicks
 * that arrive before Start do nothing.
 */
using System.Collections.Generic;
using DG.Tweening;
using static PearlsPeril.Shared.PPAdapters;
using UnityEngine;
using UnityEngine.UI;
using Alsanor.MinMVC;

namespace PearlsPeril.Shared {
    public class OpenClosePopupView : ContextBehaviour {
        [Inject] public IPopupConfiguration popupConfiguration;

        [SerializeField] private Button backgroundBtn;
        [SerializeField] private Button closeBtn;
        [SerializeField] private List<Button> additionalCloseBtns;
        /// <summary>
        /// Chooses destroy over deactivate on close; Start copies it into destroyOnClose.
        /// </summary>
        [Header("Close Buttons")] [SerializeField] private bool destroy = true;

        [Space]
        [Header("Tween Elements")] public CanvasGroup popupCanvasGroup;
        public Image backgroundImage;
        public Image characterImage;

        private bool destroyOnClose;
        private GameObject objectTarget;

        void Awake() {
            Context.Inject(this);
        }

        void Start() {
            // Close Btn Click -> Close Popup
            foreach (var btn in additionalCloseBtns) {
                AddClickTarget(btn);
            }

            AddClickTarget(closeBtn);
            AddClickTarget(backgroundBtn);
            AddAffectedObject(gameObject);
            SetDestroyOnClose(destroy);
        }

        private void SetDestroyOnClose(bool destroy) {
            destroyOnClose = destroy;
        }

        private void AddClickTarget(Button clickTarget) {
            if (clickTarget != null) {
                clickTarget.onClick.AddListener(OnCloseClick);
            }
        }

        private void AddAffectedObject(GameObject affectedObject) {
            objectTarget = affectedObject;
        }

        /// <summary>
        /// Runs on every enable, including the first, which comes before Start; injection in Awake
        /// has already happened by then.
        /// </summary>
        private void OnEnable() {
            if (popupCanvasGroup) {
                // Open Popup
                popupConfiguration.TweenConfig.TweenOpenPopup(popupCanvasGroup, backgroundImage);
            }
        }

        private void OnCloseClick() {
            if (objectTarget == null) return;
            if (popupCanvasGroup) {
                // Close Popup
                popupConfiguration.TweenConfig.TweenClosePopup(popupCanvasGroup, backgroundImage, characterImage,
                    CloseImmediate);
            } else {
                // Without a canvas group the popup closes with no animation.
                CloseImmediate();
            }
        }

        private void CloseImmediate() {
            if (destroyOnClose) {
                // When the popup has a scene root, the whole scene is unloaded using the root's
                // runtime type instead of destroying just the object.
                var root = objectTarget.GetComponent<ABaseSceneRoot>();
                if (root) {
                    SceneManager.Unload(root.GetType());
                } else {
                    Destroy(objectTarget);
                }
            } else {
                // A deactivated popup replays the open tween when it is enabled again.
                objectTarget.SetActive(false);
            }
        }
    }
}
