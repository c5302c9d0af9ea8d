using System.Collections;
using PearlsPeril.Bootstrap;
using PearlsPeril.Config;
using PearlsPeril.GameState;
using PearlsPeril.Island;
using PearlsPeril.Shared;
using PearlsPeril.Tutorial;
using VoxelBusters.NativePlugins;
using Alsanor.UnityFramework;
using Alsanor.MinMVC;

/// <summary>
/// Entry scene root. Awake resets ServiceLocator and registers time, error and player-prefs
/// services before the base setup. Start begins the platform game-service login. GoRoutine waits
/// for login data and then picks the first scene to show.
/// </summary>
public class StartRoot : ASceneRoot
{
    [Inject] PPDownloadService downloadService;
    [Inject] ConfigService configService;
    [Inject] AuthenticationService authenticationService;

    PlayerPrefsService playerPrefsService;

    protected override void Awake()
    {
        // Clears every registration before the services below are added, so they are already
        // registered when base.Awake runs.
        ServiceLocator.UnregisterAll();

        PPTime.Init(PPTime.UtcNowDeviceEpoch);
        ServiceLocator.Register(new ErrorService());

        playerPrefsService = ServiceLocator.Register(new PlayerPrefsService());

        base.Awake();
    }

    void Start()
    {
        AuthenticateGameServiceUser();   
    }

    /// <summary>
    /// Players with mastery above zero in their first scene go to the island; all others get the
    /// intro and the bundled content unpack. Waits until the player is logged in.
    /// </summary>
    protected override IEnumerator GoRoutine()
    {
        while (authenticationService.GameData == null) yield return null;
        var data = authenticationService.GameData;

        // Checks Count first, so a player with no scenes gets the intro.
        if (data.scenes.Count > 0 && data.scenes[0].mastery > 0)
        {
            SceneManager.LoadScene<IslandRoot>(true);
        }
        else
        {
            var tutorial = Context.Get<IntroTutorial>();
            tutorial.Play();
            BundledContentUnpacker.Run(downloadService, configService.Get<IsoItemConfigDict>(), data);
        }
    }

    private void AuthenticateGameServiceUser()
    {
        // Tries to log in only outside production, when game services are available and the local
        // user is not yet logged in.
        if (SbsEnvironment.CurrentEnvironment != SbsEnvironment.Environment.PRODUCTION 
            && NPBinding.GameServices.IsAvailable()
            && !NPBinding.GameServices.LocalUser.IsAuthenticated)
        {
            NPBinding.GameServices.LocalUser.Authenticate((bool _success, string _error) =>
            {
                if (!_success)
                {
                    // Only a failure is saved to player prefs; a successful login changes nothing
                    // here.
                    playerPrefsService.Save(d => d.hasGameServiceLoginFailed = true);                    
                }
            });
        }
    }
}
