/*
 * Shows an upgrade button on item panels below max level, and a click hands the panel's item to
 * the building upgrade scene.
 */
using UnityEngine;
using UnityEngine.UI;

namespace PearlsPeril.Island
{
    public class PanelUpgradeButtonRenderer : IsoPanelRenderer
    {
        [SerializeField] protected Button buttonUpgrade = null;

        private void Start()
        {
            buttonUpgrade.onClick.AddListener(HandleButtonUpgrade);
        }

        private void HandleButtonUpgrade()
        {
            // Looks up the upgrade scene with Get instead of loading it.
            BuildingUpgradeRoot upgradeScene = sceneManager.Get<BuildingUpgradeRoot>();
            upgradeScene.Show(IsoPanel.Item);
        }

        public override void Render()
        {
            bool hasValidState = !IsoPanel.Item.IsMaxLevel;
            buttonUpgrade.gameObject.SetActive(hasValidState);
        }
    }
}
