using System.Collections.Generic;
using MinMVC;
using PearlsPeril.GameState;

using Alsanor.Io;
using Alsanor.Tracking.Parameters;

namespace PearlsPeril.Shared
{
    public class StandardTrackingParameters : IParameterProvider
    {
        public void AddParametersTo(Dictionary<string, object> data)
        {
            data["gcplayerid"] = Context.Root.Get<PlayerPrefsService>().auth.userId;
            // Session length is sent as its ToString form.
            data["at"] = PPTime.SessionDuration.ToString();
        }
    }
}
