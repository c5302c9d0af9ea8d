/*
 * Deactivates its own GameObject on Awake, so the button is hidden as soon as it loads.
 */
using PearlsPeril.Shared;
using UnityEngine;
using UnityEngine.UI;

namespace PearlsPeril.Island
{
    public class DecoMoveTutorialButton : ContextBehaviour
    {
        void Awake() {
            gameObject.SetActive(false);
        }
    }
}
