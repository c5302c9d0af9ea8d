/*
 * Deactivates its own GameObject when Unity calls Awake, so the panel starts hidden.
 */
namespace PearlsPeril.Island
{
    using Shared;
    using UnityEngine;

    public class IslandRightSidebarPanel : ContextBehaviour
    {
        private void Awake()
        {
            base.gameObject.SetActive(false);
        }
    }
}
