/*
 * Declares a coroutine request for predictions; the name is optional and the timeout defaults to
 * ten seconds.
 */
using Alsanor.Coroutines;

namespace PearlsPeril.Magic8Ball
{
    public interface IMagic8BallBackendService
    {
        Wooroutine<Magic8BallResponse> RequestPredictions(string name = null, int timeoutInSeconds = 10);
    }
}
