/*
 * Wraps Facebook SDK Graph API calls and SDK initialization. The callbacks, form data, hide
 * handler and auth response are all optional and default to null.
 */
using Facebook.Unity;
using System.Collections.Generic;

namespace PearlsPeril.Shared
{
    public interface IFacebookApiHelper
    {
        void PerformAPICall(string query, HttpMethod httpMethod, FacebookDelegate<IGraphResult> callback = null, IDictionary<string, string> formData = null);
        void PerformInitCall(InitDelegate initCallback = null, HideUnityDelegate onHideUnity = null, Dictionary<string, string> authResponse = null);
    }
}
