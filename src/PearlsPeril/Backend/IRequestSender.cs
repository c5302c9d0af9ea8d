/*
 * Declares the single call that sends a request to a named endpoint and yields a RequestResponse
 * inside a coroutine.
 */
namespace PearlsPeril.Backend
{
    using Alsanor.Coroutines;
    using System.Collections.Generic;

    public interface IRequestSender
    {
        /// <summary>
        /// form defaults to null and timeoutInSeconds to -1 when the caller omits them.
        /// </summary>
        Wooroutine<RequestResponse> CreateRequestToEndpoint( string endPoint,
                                                            BackendRequestAction backendRequestAction,
                                                            Dictionary<string, string> form = null,
                                                            int timeoutInSeconds = -1 );
    }
}
