/*
 * Keeps at most one instance of a themed prefab as a child while the component is enabled,
 * destroying it on disable and rebuilding it on each theme change. The prefab is instantiated only
 * when its name contains the current theme id, ignoring case; for example, a prefab named
 * Xmas_Tree appears only while the theme is xmas.
 */
namespace PearlsPeril.Theme
{
  using PearlsPeril.Shared;
  using UnityEngine;
  using Alsanor.MinMVC;

  public class ThemeObject : ContextBehaviour
  {
    [Inject]
    public ThemeService themeService;

    [SerializeField]
    private GameObject prefab;

    private GameObject prefabInstance;

    void Awake()
    {
      Context.Inject(this);
    }

    void OnEnable()
    {
      Initialize();
    } 

    void OnDisable()
    {
      Kill();
    }   

    void Start()
    {
      themeService.themeChanged.AddListener(Initialize);
    }

    private void Kill()
    {
      if (prefabInstance)
      {
        Destroy(prefabInstance);
        prefabInstance = null;
      }
    }

    void OnDestroy()
    {
      themeService.themeChanged.RemoveListener(Initialize);
    }

    public void Initialize()
    {
      // Clearing first keeps a single instance and removes the old one when switching to default
      // or to a non-matching theme.
      Kill();
      if (themeService.IsDefaultTheme() || !prefab)
      {
        return;
      }
      if (prefab.name.ContainsIgnoreCase(themeService.CurrentTheme))
      {
        prefabInstance = Instantiate(prefab);
        prefabInstance.transform.SetParent(transform, false);
      }
    }
  }
}
