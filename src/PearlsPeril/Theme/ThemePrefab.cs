/*
 * Keeps one instance of the assigned prefab as a child while a non-default theme is active whose
 * name matches the prefab's name through ContainsIgnoreCase. It rebuilds on each themeChanged
 * signal and unhooks from the signal on destroy.
 */
using UnityEngine;
using PearlsPeril.Shared;

namespace PearlsPeril.Theme
{
    public class ThemePrefab : ContextBehaviour
    {
        [SerializeField]
        private GameObject themePrefab;

        private GameObject themeObject;
        
        void Start()
        {
            ChangeObject();
            
            ThemeService themeSrv = Context.Get<ThemeService>(null);
            if (themeSrv != null)
            {
                themeSrv.themeChanged.AddListener(ChangeObject);
            }
        }

        private void OnDestroy()
        {
            ThemeService themeSrv = Context.Get<ThemeService>(null);
            if (themeSrv != null)
            {
                themeSrv.themeChanged.RemoveListener(ChangeObject);
            }
        }

        private void ChangeObject()
        {
            // The old instance is destroyed first, so switching to the default theme or a
            // non-matching one leaves no child.
            if (themeObject)
            {
                Destroy(themeObject);
                themeObject = null;
            }
            
            ThemeService themeSrv = Context.Get<ThemeService>(null);
            if (themeSrv == null || themeSrv.IsDefaultTheme() || !themePrefab)
            {
                return;
            }
            if (themePrefab.name.ContainsIgnoreCase(themeSrv.CurrentTheme))
            {
                themeObject = Instantiate(themePrefab) as GameObject;
                // Passing false keeps the prefab's local position, rotation and scale under this
                // object.
                themeObject.transform.SetParent(transform, false);
            }
        }
    }
}
