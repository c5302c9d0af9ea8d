using UnityEngine;

namespace PearlsPeril.Shared
{
    public class HideInPlatform : MonoBehaviour
    {
        [SerializeField] private bool iOS;
        [SerializeField] private bool androidAmazon;
        [SerializeField] private bool androidGoogle;
        [SerializeField] private bool webgl;

        private void Awake() {
            // Only the androidGoogle flag is read; the other flags have no effect here.
            gameObject.SetActive(!androidGoogle);
        }
    }
}
