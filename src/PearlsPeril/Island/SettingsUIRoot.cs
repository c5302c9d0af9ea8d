/*
 * Adds a debug-menu button to the settings scene root, visible only in CI or staging
 * configurations. The button is shown and given its click listener in Start. The click loads the
 * debug menu scene through the base class's sceneManager.
 */
using PearlsPeril.Environment;
using PearlsPeril.Shared;

using UnityEngine;
using UnityEngine.UI;

using Alsanor.MinMVC;

namespace PearlsPeril.Island
{
    public class SettingsUIRoot : ABaseSceneRoot
    {
        [Inject] public IEnvironment environment;

        [SerializeField] private Button debugButton;

        private void Start()
        {
            // Outside CI and staging the button's active state is left as it is in the scene, and
            // no listener is added.
            if (environment.Config.IsCI || environment.Config.IsStaging)
            {
                debugButton.gameObject.SetActive(true);
                debugButton.onClick.AddListener(ShowDebugMenu);
            }
        }

        private void ShowDebugMenu()
        {
                sceneManager.LoadScene<DebugMenuRoot>(true);
        }
    }
}
