/*
 * Calls backendService.Sync with the given account type and the stored device user id, then clears
 * the local device identity and restarts. deviceAuth is read before the request, so the same
 * record is deleted afterwards. On success the steps run in order: delete the stored device auth,
 * and save prefs with deviceUserPrestige at 0. Then delete the keychain device account for the
 * configured environment, load the returned user into the game state and restart.
 */
using System;
using System.Collections;
using PearlsPeril.Backend;
using PearlsPeril.Environment;
using PearlsPeril.GameState;
using PearlsPeril.GameStateServices;
using UnityEngine;
using Alsanor.Coroutines;
using Alsanor.MinMVC;

namespace PearlsPeril.Shared.User
{
    public class UserSyncSelectedGameState : IUserSyncSelectedGameState
    {
        [Inject] public IBootstrapBackendService backendService;
        [Inject] public IEnvironment environment;
        [Inject] public IGameStateService gameStateService;
        [Inject] public IPlayerPrefsService playerPrefsService;
        [Inject] public IWooroutineRunner wooroutineRunner;


        #region IUserSync implementation
        public void Execute(string accountType)
        {
            wooroutineRunner.StartCoroutine(SyncGameStateRoutine(accountType));
        }
        #endregion


        private IEnumerator SyncGameStateRoutine(string accountType)
        {
            IAuthData deviceAuth = playerPrefsService.DeviceAuth;

            var sync = backendService.Sync(accountType, deviceAuth.userId);

            yield return sync;

            if (!sync.HasError)
            {
                playerPrefsService.DeleteAuth(deviceAuth);

                playerPrefsService.Save(data =>
                {
                    data.deviceUserPrestige = 0;
                });

                GZKeychainUnityBridge.DeleteDeviceAccount(environment.Config.sbsEnvironment);
                gameStateService.Update(sync.ReturnValue.user);

                BootstrapRoot.Restart();
            }
            else
            {
                // On failure no local data is touched, and the exception rises from the coroutine
                // after Execute has returned.
                throw new Exception("Unable to synchroinze game state. " + sync.Exception);
            }
        }
    }
}
