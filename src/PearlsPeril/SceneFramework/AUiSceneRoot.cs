/*
 * Adds show and close flows to a parameterised scene root, driven by the required
 * UiTransitionManager. ShowUi activates the object when disableOnClose is set, runs the
 * in-transitions and then dispatches OnShowUiSignal. CloseUi runs the out-transitions, then either
 * deactivates the object or unloads the whole scene, and only after that dispatches
 * OnCloseUiSignal. The back button closes the UI.
 */
using System.Collections;
using PearlsPeril.SceneFramework;
using UnityEngine;
using Alsanor.Signals;

namespace PearlsPeril.SceneFramework
{
    [RequireComponent(typeof(UiBackButtonBehaviour))]
    [RequireComponent(typeof(UiTransitionManager))]
    public abstract class AUiSceneRoot<TParams> : AParamSceneRoot<TParams>, IUiScene, IBackButtonHandler where TParams : AParam
    {
        /// <summary>
        /// When true, closing only deactivates the GameObject so it can be shown again. When false,
        /// closing unloads the scene.
        /// </summary>
        [SerializeField]
        private bool disableOnClose = false;
        
        public AwaitSignal OnShowUiSignal { get; private set; }
        public AwaitSignal OnCloseUiSignal { get; private set; }

        private UiTransitionManager uiTransitionManager;

        protected override void Awake()
        {
            base.Awake();

            OnShowUiSignal = new AwaitSignal();
            OnCloseUiSignal = new AwaitSignal();

            uiTransitionManager = GetComponent<UiTransitionManager>();
        }
        
        public virtual void HandleBackButton()
        {
            CloseUi();
        }

        public Coroutine ShowUi()
        {
            // Activation comes first because Unity cannot start a coroutine on an inactive
            // GameObject.
            ApplyOpenBehaviour();
            return StartCoroutine(ShowUiRoutine());
        }

        private IEnumerator ShowUiRoutine()
        {
            yield return uiTransitionManager.StartInTransitions();
            OnShowUiSignal.Dispatch();
        }

        public Coroutine CloseUi()
        {
            return StartCoroutine(CloseUiRoutine());
        }

        private IEnumerator CloseUiRoutine()
        {
            yield return uiTransitionManager.StartOutTransitions();
            ApplyCloseBehaviour();
            OnCloseUiSignal.Dispatch();
        }
        
        private void ApplyOpenBehaviour()
        {
            if (disableOnClose)
            {
                gameObject.SetActive(true);
            }
        }
        
        private void ApplyCloseBehaviour()
        {
            if (disableOnClose)
            {
                gameObject.SetActive(false);
            }
            else
            {
                UnloadScene();
            }
        }
    }
}
