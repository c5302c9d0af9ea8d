/*
 * Shows or hides a target GameObject from the sibling Toggle's state. The object is active when
 * isOn equals showOnIsOn, so with the default false it appears while the toggle is off.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Shared.Scripts.UI
{
    [RequireComponent(typeof(Toggle))]
    public class ToggleGameObject : MonoBehaviour
    {
        [SerializeField] private GameObject toggleObject;
        [SerializeField] private bool showOnIsOn = false;
        private Toggle toggle;

        private void Start ()
        {
            toggle = GetComponent<Toggle>();
            // Applies the current state once before listening, because the listener only fires on
            // later changes.
            ToggleChanged(toggle.isOn);
            toggle.onValueChanged.AddListener(ToggleChanged);
        }

        private void ToggleChanged(bool selected)
        {
            toggleObject.SetActive(selected == showOnIsOn);
        }
    }
}
