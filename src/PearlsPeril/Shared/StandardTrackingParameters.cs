/*
 * Adds the player's auth user id and the current session duration, as text, to a tracking
 * parameter dictionary, overwriting any existing values under those keys.
 */
using System.Collections.Generic;
using MinMVC;
using PearlsPeril.GameState;

using Alsanor.Tracking.Parameters;

namespace PearlsPeril.Shared
{
    public class StandardTrackingParameters : IParameterProvider
    {
        public void AddParametersTo(Dictionary<string, object> data)
        {
            data["gcplayerid"] = Context.Root.Get<PlayerPrefsService>().Auth.userId;
            data["at"] = PPTime.SessionDuration.ToString();
        }
    }
}
