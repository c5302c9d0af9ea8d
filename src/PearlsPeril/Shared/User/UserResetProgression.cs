/*
 * Asks the backend to reset the player's progression and restarts the game once that succeeds.
 * Execute returns as soon as the routine starts, so the outcome shows only as a restart or an
 * exception.
 */
using UnityEngine;
using System;
using System.Collections;
using Alsanor.Coroutines;
using Alsanor.MinMVC;
using PearlsPeril.Backend;
using PearlsPeril.GameStateServices;

namespace PearlsPeril.Shared.User
{
    public class UserResetProgression : IUserResetProgression
    {
        [Inject] public IWooroutineRunner wooroutineRunner;
        [Inject] public IBootstrapBackendService backendService;
        [Inject] public IGameStateService gameStateService;

        #region IUserSync implementation
        public void Execute()
        {
            wooroutineRunner.StartCoroutine(ResetProgressionRoutine());
        }
        #endregion

        private IEnumerator ResetProgressionRoutine()
        {
            // The flag is set before the request and stays set if the request fails.
            gameStateService.GameData.HasResetProgression = true;

            var resetProgressionRoutine = backendService.ResetProgression();
            yield return resetProgressionRoutine;

            if (!resetProgressionRoutine.HasError)
            {
                BootstrapRoot.Restart();
            }
            else
            {
                // Thrown inside the coroutine after Execute has already returned, so Execute's
                // caller never receives it.
                throw new Exception("Error trying to Reset GameState! " + resetProgressionRoutine.Exception);
            }
        }
    }
}
