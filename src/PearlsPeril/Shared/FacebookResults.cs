/*
 * Data shapes for Facebook SDK and Graph responses. FBResult turns an SDK result into success,
 * cancelled or error and logs the errors. The plain classes mirror Graph JSON for users, pictures,
 * permissions and currency.
 */
using System;
using UnityEngine;
using System.Collections.Generic;
using Facebook.Unity;
using PearlsPeril.GameState;
using Alsanor.Services.ErrorAnalytics;
using Newtonsoft.Json;

namespace PearlsPeril.Shared {
  public class FBResult {
    public enum ResultState {
      PENDING,
      SUCCESS,
      CANCELLED,
      ERROR
    }

    /// <summary>
    /// Checks run in this order: a null result, then a non-empty Error, then Cancelled, then a
    /// non-empty raw body. An empty body with no error counts as ERROR with RawResult "Empty
    /// Response". The constructor never sets PENDING, and a cancelled result leaves RawResult and
    /// Error null.
    /// </summary>
    public FBResult(IResult result) {
      if (result == null) {
        Log.Error("Facebook Error", "Null Response");

        State = ResultState.ERROR;
        RawResult = "Null Response";
        return;
      }
      if (!string.IsNullOrEmpty(result.Error)) {
        Log.Error("Facebook Error", result.Error, new Dictionary<string, object> { { "raw_result", result.RawResult } });

        State = ResultState.ERROR;
        RawResult = result.RawResult;
        Error = result.Error;
      }
      else if (result.Cancelled) {
        State = ResultState.CANCELLED;
      }
      else if (!string.IsNullOrEmpty(result.RawResult)) {
        State = ResultState.SUCCESS;
        RawResult = result.RawResult;
      }
      else {
        Log.Error("Facebook Error", "Empty Response");

        State = ResultState.ERROR;
        RawResult = "Empty Response";
      }
    }

    /// <summary>
    /// State of the result (failed, succeeded, canceled)
    /// </summary>
    public ResultState State { get; private set; }

    /// <summary>
    /// The raw response from Facebook
    /// </summary>
    public string RawResult { get; private set; }

    /// <summary>
    /// The error message
    /// </summary>
    public string Error { get; private set; }
  }    


  public class FBProfilePictureResult {
    public bool useSilhouette;
    public Texture2D texture;
  }

  public class FBPermissionResult {
    public List<FBPermission> data;
  }

  public class FBPermission {
    public string permission;
    public string status;
  }

  public class FBUserContainer {
    public List<FBUser> data;
  }

  public class FBPreferredCurrency {
    public const string DEFAULT_CURRENCY = "usd";

    public int currency_offset;
    public float usd_exchange;
    public float usd_exchange_inverse;
    public string user_currency;
  }

  public class FBUser {
    /// <summary>
    /// Same name as the sprite that FacebookService.GetFacebookSilhouetteSprite looks up.
    /// </summary>
    public const string SILHOUETTE = "fb_user";

    [JsonIgnore]
    public string PictureUrl {
      get {
        var ppd = picture.data;
        return ppd.is_silhouette ? SILHOUETTE : ppd.url;
      }
    }

    public string id;
    public string name;
    public string first_name;
    public FBUserPictureContainer picture;

    /// <summary>
    /// Identity is the id alone, so two records for the same user with different names or pictures
    /// compare equal. GetFriendsListRoutine's last-item comparison depends on this.
    /// </summary>
    public override bool Equals(object obj) {
      if (obj == null) return false;
      var objAsPart = obj as FBUser;
      if (objAsPart == null) return false;
      return Equals(objAsPart);
    }

    public bool Equals(FBUser u) {
      if (u == null) return false;
      return id.Equals(u.id);
    }

    public override int GetHashCode() {
      return id.GetHashCode();
    }
  }

  public class FBUserPictureContainer {
    public FBUserPicture data;
  }

  public class FBUserPicture {
    public string url;
    /// <summary>
    /// Defaults to true, so a picture object that is never filled reads as a silhouette, such as
    /// the empty one ProcessPictureInfoCallback returns on failure.
    /// </summary>
    public bool is_silhouette = true;
  }

}
