/*
 * Shared setup for friend-selector grids. On Awake the grid injects itself from the context, shows
 * the preloader and disables the send button until a subclass loads its data. Execute is the
 * subclass's action for the send button.
 */
using PearlsPeril.Shared;
using UnityEngine;
using Alsanor.Coroutines;
using Alsanor.MinMVC;
using UnityEngine.UI;

namespace PearlsPeril.MultiFriendSelector {
    public abstract class MFSGrid : AMFSDataSource {

        [SerializeField]
        private Image preloader;
        [SerializeField]
        protected UnityEngine.UI.Button sendRequests;

        [Inject]
        public MFSService mfsService;

        [Inject]
        public FacebookService facebookService;

        [Inject]
        public SessionService sessionService;

        protected bool PreloaderActive {
            set {
                preloader.gameObject.SetActive(value);
            }
        }

        /// <summary>
        /// Private, so subclasses rely on this setup rather than replacing it. Both serialized
        /// references must be assigned or this fails.
        /// </summary>
        private void Awake() {
            ContextBehaviour.Context.Inject(this);
            PreloaderActive = true;
            sendRequests.interactable = false;
        }

        public abstract void Execute();
    }
}
