/*
 * Shows one preloader instance, created from the prefab on first use, under the given parent or
 * else under this object's parent. It is re-parented and centred only when the parent changes.
 * Hide only deactivates it, while Remove destroys it so the next Show creates a new one.
 */
using UnityEngine;

namespace PearlsPeril.AdventureClubs.Shared
{
    public class AdventureClubsPreloader : MonoBehaviour
    {
        [SerializeField]
        private GameObject preloaderPrefab;
        private GameObject preloader;

        public void Show(Transform parent = null)
        {

            if (preloader == null)
            {
                preloader = Instantiate(preloaderPrefab);
            }

            parent = parent ?? transform.parent;

            if (parent != preloader.transform.parent)
            {
                preloader.transform.SetParent(parent, false);
                preloader.GetComponent<RectTransform>().anchoredPosition = Vector2.zero;
            }

            preloader.SetActive(true);
        }

        public void Hide() { preloader.SetActive(false); }

        public void Remove()
        {
            Hide();
            Destroy(preloader);
            preloader = null;
        }
    }
}
