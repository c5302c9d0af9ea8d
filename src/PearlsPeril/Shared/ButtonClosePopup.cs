/*
 * Closes the enclosing scene-root popup when this object's Button is clicked or the scene root
 * raises its back-button signal. Awake stores the signal, so it is already set when OnEnable
 * subscribes. OnDisable removes the same handler.
 */
using UnityEngine;
using UnityEngine.UI;
using Alsanor.Signals;

namespace PearlsPeril.Shared
{
    [DisallowMultipleComponent]
    [RequireComponent(typeof(Button))]
    public class ButtonClosePopup : ClosePopupAbstract
    {
        private PPSignal backButtonSignal;

        private void Awake()
        {
            backButtonSignal = GetComponentInParent<ASceneRoot>().OnBackButtonSignal;
        }

        private void Start ()
        {
            AddClickTarget(GetComponent<Button>());
            AddAffectedObject(GetComponentInParent<ASceneRoot>().gameObject);
        }

        private void OnEnable()
        {
            backButtonSignal.AddListener(OnCloseClick);
        }

        private void OnDisable()
        {
            backButtonSignal.RemoveListener(OnCloseClick);
        }
    }
}
