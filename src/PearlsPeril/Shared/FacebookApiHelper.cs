/*
 * Wraps the Facebook SDK's FB.API and FB.Init behind IFacebookApiHelper, so Graph calls and SDK
 * init go through an injected dependency. It also provides WaitForFacebookApiCall, a yield
 * instruction that starts a Graph call and keeps a coroutine waiting until the callback has
 * produced a result.
 */
using System;
using System.Collections.Generic;
using Facebook.Unity;
using UnityEngine;

namespace PearlsPeril.Shared {
  public class FacebookApiHelper : IFacebookApiHelper {
    public void PerformAPICall(string query, HttpMethod httpMethod,
                               FacebookDelegate<IGraphResult> callback = null,
                               IDictionary<string, string> formData = null) {
      FB.API(query, httpMethod, callback, formData);
    }

    /// <summary>
    /// The optional auth response dictionary reaches FB.Init as a JSON string, or as null when none
    /// is given.
    /// </summary>
    public void PerformInitCall(InitDelegate initCallback = null,
                                HideUnityDelegate onHideUnity = null,
                                Dictionary<string, string> authResponse = null
                                ) {
      //see https://developers.facebook.com/docs/unity/reference/current/FB.Init

      string authResponseJson = authResponse != null
        ? PPAdapters.Json.ToJson(authResponse)
        : null;
      FB.Init(initCallback, onHideUnity, authResponseJson);
    }
  }

  /// <summary>
  /// The request is issued in the constructor, so it has already started before the instance is
  /// yielded.
  /// </summary>
  public class WaitForFacebookApiCall<T> : CustomYieldInstruction where T : class {
    public T Result {
      get;
      private set;
    }

    public WaitForFacebookApiCall(IFacebookApiHelper apiWrapper, string graphCall, HttpMethod httpMethod, Func<IGraphResult, T> callback = null, IDictionary<string, string> formData = null) {
      Result = default(T);

      // Without a callback, the raw result becomes an FBResult, which only fills Result when T is
      // FBResult or object. With a callback, its return value is used, and that value must be
      // non-null for the wait to end.
      apiWrapper.PerformAPICall(graphCall, httpMethod, result => {
        if (callback == null) {
          Result = new FBResult(result) as T;
          return;
        }
        Result = callback(result);
      }, formData);
    }

    /// <summary>
    /// Unity resumes the waiting coroutine once this turns false, that is, once Result is non-null.
    /// </summary>
    public override bool keepWaiting {
      get {
        return Result == null;
      }
    }
  }

  /// <summary>
  /// WebApi wrapper for the facebook SDK
  /// </summary>
  public interface IFacebookApiHelper {
    void PerformAPICall(string query, HttpMethod httpMethod,
                        FacebookDelegate<IGraphResult> callback = null,
                        IDictionary<string, string> formData = null);

    void PerformInitCall(InitDelegate initCallback = null,
                         HideUnityDelegate onHideUnity = null,
                         Dictionary<string, string> authResponse = null);
  }

}
