/*
 * Fills four token views, one per unlimited energy kind, in Start and then snaps the attached
 * EasySnapper to its first position.
 */
using PearlsPeril.GameState;
using UnityEngine;
using UnityEngine.UI;

namespace PearlsPeril.Island
{
    public class InventoryUnlimitedEnergyContentView : MonoBehaviour
    {
        [SerializeField]
        private InventoryUnlimitedEnergyView ue60View;
        [SerializeField]
        private InventoryUnlimitedEnergyView ue15View;
        [SerializeField]
        private InventoryUnlimitedEnergyView ue10View;
        [SerializeField]
        private InventoryUnlimitedEnergyView ue5View;

        EasySnapper snapper;

        void Awake()
        {
            // The snapper must sit on the same GameObject; otherwise GetComponent yields null and
            // Snap in Start throws.
            snapper = GetComponent<EasySnapper>();
        }

        void Start ()
        {
            ue60View.Show(UnlimitedEnergyId.UE_60);
            ue15View.Show(UnlimitedEnergyId.UE_15);
            ue10View.Show(UnlimitedEnergyId.UE_10);
            ue5View.Show(UnlimitedEnergyId.UE_5);
            snapper.Snap(0);
        }
    }
}
