/*
 * Declares login as a coroutine that yields start-response data, logout that can also remove
 * Facebook local data, and a merge-state flag.
 */
using System.Collections;
using PearlsPeril.GameState;
using Alsanor.Coroutines;

namespace PearlsPeril.Shared
{
    public interface IAuthenticationService
    {
        bool HasMergebleState { get; }
        Wooroutine<StartResponseData> Login();
        IEnumerator Logout(bool removesFacebookLocalData = false);
    }
}
