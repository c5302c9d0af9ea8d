/*
 * Hooks the maintenance screen's confirm button to BootstrapRoot.Restart when the scene starts.
 */
using Alsanor.MinMVC;

using UnityEngine;
using UnityEngine.UI;

namespace PearlsPeril.Maintenance
{
    public class MaintenanceRoot : ABaseSceneRoot
    {
        [SerializeField]
        Button confirmButton = null;

        void Start()
        {
            confirmButton.onClick.AddListener(BootstrapRoot.Restart);
        }
    }
}
