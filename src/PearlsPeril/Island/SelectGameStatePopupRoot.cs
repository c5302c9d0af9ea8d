/*
 * Lets the player pick which of two saved game states to keep: the one stored in device player
 * prefs or the one from the game-state service, each shown with its prestige. Init sorts the two
 * prestige values into the high and low labels and records which account each label belongs to.
 * Continue dispatches the high account at once, but asks for confirmation before dispatching the
 * low one. Any dispatch on completeSignal runs SyncSelectedGameState, which executes the sync
 * command with the account string. Closing instead tracks a cancel event, logs out and calls
 * BootstrapRoot.Restart.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Alsanor.Coroutines;
using PearlsPeril.Localization;
using Alsanor.Signals;
using System.Linq;
using System.Collections;
using Alsanor.UnityFramework;
using Alsanor.MinMVC;

namespace PearlsPeril.Island
{
    using GameState;
    using Shared;
    using GameStateServices;
    using Shared.User;


	public class SelectGameStatePopupRoot : ABaseSceneRoot
	{
		
		[Inject] public ILocalizationService localizationService;

		[SerializeField] Button continueButton;
		[SerializeField] Button closeButton;
		[SerializeField] Button darkLayerButton;

		[SerializeField] TMP_Text lowPrestigeLabel;
		[SerializeField] TMP_Text highPrestigeLabel;

		[Inject] public IAuthenticationService authenticationService;
		[Inject] public IGameStateService gameStateService;
		[Inject] public IPlayerPrefsService playerPrefsService;
        [Inject] public TrackingService trackingService;

        public const string FACEBOOK_ACCOUNT = "facebook";
        public const string DEVICE_ACCOUNT = "device";

        /// <summary>
        /// Hold FACEBOOK_ACCOUNT or DEVICE_ACCOUNT as assigned by Init from the prestige
        /// comparison; these are the only values ever dispatched on completeSignal.
        /// </summary>
        string highAccount;
        string lowAccount;

        public PPSignal<string> completeSignal = new PPSignal<string>();

        protected override void Awake()
        {
            base.Awake();
            // Init runs after base.Awake and reads the injected services, so labels and accounts
            // are set before Start wires any button.
            Init();
        }

        void Start()
		{
			continueButton.onClick.AddListener(ContinueClicked);
			closeButton.onClick.AddListener(HandleButtonCloseClicked);
			darkLayerButton.onClick.AddListener(HandleButtonCloseClicked);
		}

		void Init()
		{			
			int deviceUserPrestige = playerPrefsService.Data.deviceUserPrestige;
			int facebookPrestige = gameStateService.GameData.prestige;
            // The sync is attached before any button listener exists, so every dispatch path below
            // reaches it.
            completeSignal.AddListenerOnce(SyncSelectedGameState);
			// Ties fall to the else branch, so equal prestige counts the Facebook state as high.
			// Example: device 120 and Facebook 90 puts 120 in the high label, highAccount =
			// DEVICE_ACCOUNT and lowAccount = FACEBOOK_ACCOUNT.
			if (deviceUserPrestige > facebookPrestige)
			{
				highPrestigeLabel.text = $"{deviceUserPrestige} {localizationService.GetText("prestige")}";
				lowPrestigeLabel.text = $"{facebookPrestige} {localizationService.GetText("prestige")}";
				highAccount = DEVICE_ACCOUNT;
				lowAccount = FACEBOOK_ACCOUNT;
			}

			else
			{
				highPrestigeLabel.text = $"{facebookPrestige} {localizationService.GetText("prestige")}";
				lowPrestigeLabel.text = $"{deviceUserPrestige} {localizationService.GetText("prestige")}";
				highAccount = FACEBOOK_ACCOUNT;
				lowAccount = DEVICE_ACCOUNT;
			}
		}

		void ContinueClicked()
		{
            ToggleGroup toggleGroup = gameObject.GetComponent<ToggleGroup>();
            // Needs at least one active toggle in the ToggleGroup on this GameObject, or First()
            // throws; the toggle's GameObject name, not its position, chooses the branch.
            Toggle currentToggle = toggleGroup.ActiveToggles().First();
			if(currentToggle.name == "low")
			{
				string message = localizationService.GetText("popup.ios.select_game_state.alert.lowervalue");
				string noText = localizationService.GetText("popup.ios.select_game_state.alert.no");
				string yesText = localizationService.GetText("popup.ios.select_game_state.alert.yes");

				// Keeping the lower-prestige state needs a second confirmation; the dialog's
				// answer arrives in HandleGamestateMergeButtonClicked.
				sceneManager.LoadScene<GenericNotificationPopupRoot>(true, (root) => {
					var parameters = new GenericNotificationPopupParameters(null, message, noText, yesText, GenericNotificationPopupParameters.WindowMode.Dialog);
					root.Show(parameters);
					root.buttonClickedSignal.AddListener(HandleGamestateMergeButtonClicked);
				}, true);
			} else {
				SendMergeTrackingCall(highAccount);
				completeSignal.Dispatch(highAccount);
			}

		}

		void HandleGamestateMergeButtonClicked(int i)
		{
			// Only button index 1 keeps the low state; any other index dispatches nothing and
			// leaves this popup open.
			if(i == 1)
			{
				SendMergeTrackingCall(lowAccount);			
				completeSignal.Dispatch(lowAccount);
			}
		}

		void HandleButtonCloseClicked()
		{
			// No account is passed, so the tracked event is the cancel one.
			SendMergeTrackingCall();			
			StartCoroutine(RestartRoutine());
		}

		IEnumerator RestartRoutine()
		{
			// Logout has to finish before the restart, so the restart begins without the current
			// session.
			yield return authenticationService.Logout(true);
			BootstrapRoot.Restart();
		}

        void SendMergeTrackingCall(string account = null)
        {
            string chosenAccount;
            // Maps the account string to a tracking event name; null or any other value becomes
            // the cancel event.
            switch (account)
            {
                case FACEBOOK_ACCOUNT:
                    chosenAccount = "state_merge__merge_fb";
                    break;
                    
                case DEVICE_ACCOUNT:
                    chosenAccount = "state_merge__merge_d";
                    break;

                default:
                    chosenAccount = "state_merge__merge_cancel";
                    break;
            }

            var paramMap = new System.Collections.Generic.Dictionary<string, object>();
            // Both prestige values go with every event, whichever account was chosen.
            paramMap["dp"] = playerPrefsService.Data.deviceUserPrestige;
            paramMap["fbp"] = gameStateService.GameData.prestige;
            trackingService.Track(chosenAccount, paramMap);         
        }

        void SyncSelectedGameState(string accountType)
        {
            // The command is resolved from the context when the signal fires and gets the raw
            // account string, FACEBOOK_ACCOUNT or DEVICE_ACCOUNT.
            IUserSyncSelectedGameState syncCmd = Context.Get<IUserSyncSelectedGameState>();
            syncCmd.Execute(accountType);
        }
    }
}
