/*
 * Builds the signed form requests the game sends to its backend, one overridable method per call,
 * each returning the Wooroutine made by the injected request sender. Most methods gather their
 * fields, pass them to CreateForm, and hand the result to CreateRequestToEndpoint with an endpoint
 * path and a BackendRequestAction. CreateForm is the shared step: it always adds the device id,
 * serializes and signs any data payload, adds the session id and extra fields, and on CI or
 * staging configs attaches stored A/B test overrides. The methods are protected virtual so a
 * subclass can replace any single call, as the mockable service does.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using MinMVC;
using UnityEngine;
using Alsanor.Coroutines;
using Alsanor.LitJSON;

using PearlsPeril.Config;
using PearlsPeril.Environment;
using PearlsPeril.GameState;
using PearlsPeril.GameStateServices;
using PearlsPeril.Shared;

using Alsanor.Services.InAppPurchase;

namespace PearlsPeril.Backend
{
	public abstract class BackendRoutines
	{
		[Inject]
		public IPlayerPrefsService playerPrefsService;
		[Inject]
		public EnvironmentModel environment;
		[Inject]
		public UnityRequestSender unityRequestSender;
		[Inject]
		public IConfigService configService;

		/// <summary>
		/// Passed only by the init, setup, bootstrap, start and Facebook setup requests; every
		/// other request leaves the timeout to the sender's default.
		/// </summary>
		const int TIMEOUT_FOR_REQUESTS_THAT_CAN_TIME_OUT = 10;

		/// <summary>
		/// Every request goes through this property, which exposes the injected UnityRequestSender
		/// through the IRequestSender interface.
		/// </summary>
		protected IRequestSender RequestSender { get { return unityRequestSender; } }

		protected virtual Wooroutine<RequestResponse> InitRoutine()
		{
			return RequestSender.CreateRequestToEndpoint("/android/init", BackendRequestAction.Read, null, TIMEOUT_FOR_REQUESTS_THAT_CAN_TIME_OUT);
		}

		protected virtual Wooroutine<RequestResponse> SetupRoutine(string userId)
		{
			// The sig is computed from the stored Auth userId and tokenId, not from the userId
			// argument; with null data CreateForm adds no sig of its own, so this entry is the
			// only one.
			Dictionary<string, string> additionalFields = new Dictionary<string, string>{
				{ "user_id", userId },
				{ "sig", SignatureProvider.GetSetupSignature(playerPrefsService.Auth.userId, playerPrefsService.Auth.tokenId) },
			};

			var form = CreateForm(null, null, additionalFields);
			return RequestSender.CreateRequestToEndpoint("/android/setup", BackendRequestAction.Read, form, TIMEOUT_FOR_REQUESTS_THAT_CAN_TIME_OUT);
		}

		protected virtual Wooroutine<RequestResponse> BootstrapRoutine(string clientVersion, string userId)
		{
			Dictionary<string, string> additionalFields = new Dictionary<string, string>();

			// A null or empty user id leaves the user_id key out entirely rather than sending it
			// blank, while client_version and sig are always sent.
			if (!String.IsNullOrEmpty(userId))
				additionalFields["user_id"] = userId;

			additionalFields["client_version"] = clientVersion;
			additionalFields["sig"] = SignatureProvider.GetSetupSignature(playerPrefsService.Auth.userId, playerPrefsService.Auth.tokenId);

			var form = CreateForm(null, null, additionalFields);
			var wooroutine = RequestSender.CreateRequestToEndpoint("/android/bootstrap", BackendRequestAction.Read, form, TIMEOUT_FOR_REQUESTS_THAT_CAN_TIME_OUT);
			// Subscribes to completion so Endpoints.ResetTransactionId runs once this bootstrap
			// request completes.
			wooroutine.OnComplete += (Wooroutine<RequestResponse> wooAfter) => Endpoints.ResetTransactionId();
			return wooroutine;
		}

		protected virtual Wooroutine<RequestResponse> StartRoutine()
		{
			// Only device_id and session_id are sent; with no data there is no sig field.
			var form = CreateForm(sessionId: environment.SessionId);
			return RequestSender.CreateRequestToEndpoint(Endpoints.START, BackendRequestAction.Read, form, TIMEOUT_FOR_REQUESTS_THAT_CAN_TIME_OUT);
		}

		protected virtual Wooroutine<RequestResponse> FacebookInitRoutine(string facebookId, string facebookToken, string deviceUserId)
		{
			var additionalFields = new Dictionary<string, string> {
				{ "facebook_id", facebookId },
				{ "access_token", facebookToken },
			};

			// The device user id and its signature travel under dev_ keys, signed with the
			// currently stored Auth credentials; unlike the other setup calls, no timeout is
			// passed here.
			if (!String.IsNullOrEmpty(deviceUserId))
				additionalFields["dev_user_id"] = deviceUserId;

			additionalFields["dev_sig"] = SignatureProvider.GetSetupSignature(playerPrefsService.Auth.userId, playerPrefsService.Auth.tokenId);

			var form = CreateForm(null, null, additionalFields);
			return RequestSender.CreateRequestToEndpoint("/android/fbinit", BackendRequestAction.Read, form);
		}

		protected virtual Wooroutine<RequestResponse> FacebookSetupRoutine(string facebookId)
		{
			Dictionary<string, string> additionalFields = new Dictionary<string, string>{
				{ "facebook_id", facebookId },
				{ "sig", SignatureProvider.GetSetupSignature(playerPrefsService.Auth.userId, playerPrefsService.Auth.tokenId) },
			};

			var form = CreateForm(null, null, additionalFields);
			return RequestSender.CreateRequestToEndpoint("/android/fbsetup", BackendRequestAction.Read, form, TIMEOUT_FOR_REQUESTS_THAT_CAN_TIME_OUT);
		}

		protected virtual Wooroutine<RequestResponse> CallRoutine(string endPoint, BackendRequestAction backendRequestAction, IDataTemplate data)
		{
			// The template is serialized to JSON as the data field and signed together with the
			// session id.
			var form = CreateForm(data, environment.SessionId);
			return RequestSender.CreateRequestToEndpoint(endPoint, backendRequestAction, form);
		}

		protected virtual Wooroutine<RequestResponse> CallRoutine(string endPoint, BackendRequestAction backendRequestAction, Dictionary<string, string> form)
		{
			// Writes device_id straight into the caller's dictionary, replacing any existing
			// value; this path adds no signature and no session id.
			form["device_id"] = Alsanor.DeviceInfo.DeviceId.uniqueIdentifier;
			return RequestSender.CreateRequestToEndpoint(endPoint, backendRequestAction, form);
		}

		protected virtual Wooroutine<RequestResponse> CallRoutine(string endPoint, BackendRequestAction backendRequestAction)
		{
			return RequestSender.CreateRequestToEndpoint(endPoint, backendRequestAction);
		}

		protected virtual Wooroutine<RequestResponse> SyncRoutine(string accountType, string deviceUserId)
		{
			// Checked before any field is built, so a missing device account throws here and no
			// request is created.
			IAuthData deviceAuth = playerPrefsService.DeviceAuth;
			if (!deviceAuth.hasAccount)
				throw new Exception("no local device account found!");

			// These fields go in as CreateForm's data argument, so they are serialized to JSON and
			// signed rather than added as separate form keys; the dev_sig inside uses the device
			// credentials, not the current Auth ones.
			var additionalFields = new Dictionary<string, string>{
				{ "account", accountType },
				{ "dev_user_id", deviceUserId },
				{ "dev_sig", SignatureProvider.GetSetupSignature(deviceAuth.userId, deviceAuth.tokenId) },
			};

			var form = CreateForm(additionalFields, environment.SessionId);
			return RequestSender.CreateRequestToEndpoint(Endpoints.SYNC, BackendRequestAction.Read, form);
		}

		protected virtual Wooroutine<RequestResponse> GetBackendFacebookFriendsRoutine(List<string> friendsFbIds)
		{
			var data = new Dictionary<string, object>();
			data["players"] = friendsFbIds;
			var form = CreateForm(data, environment.SessionId);
			return RequestSender.CreateRequestToEndpoint(Endpoints.FACEBOOK_FRIENDS, BackendRequestAction.Read, form);
		}

		protected virtual Wooroutine<RequestResponse> PrepareFacebookRequestRoutine(string requestType, string spec = null)
		{
			var additionalFields = new Dictionary<string, string> {
				{ "type", requestType },
			};
			// spec is sent only when non-empty, so a blank spec and a missing one both leave the
			// key out.
			if (StringExtensions.IsNullOrEmpty(spec) == false)
			{
				additionalFields["spec"] = spec;
			}
			var form = CreateForm(sessionId: environment.SessionId, additionalFields: additionalFields);
			return RequestSender.CreateRequestToEndpoint(Endpoints.FACEBOOK_PREPARE_REQUEST, BackendRequestAction.Read, form);
		}

		protected virtual Wooroutine<RequestResponse> CreateFacebookRequestRoutine(string requestType, string[] receivers, string spec = null)
		{
			var additionalFields = new Dictionary<string, string> {
				{ "type", requestType },
				{ "receivers", string.Join(",", receivers) },
			};
			if (StringExtensions.IsNullOrEmpty(spec) == false)
			{
				additionalFields["spec"] = spec;
			}
			// Unlike the prepare call, no session id is passed, so the form has device_id and
			// these fields only.
			var form = CreateForm(additionalFields: additionalFields);
			return RequestSender.CreateRequestToEndpoint(Endpoints.FACEBOOK_CREATE_REQUEST, BackendRequestAction.Read, form);
		}

		protected virtual Wooroutine<RequestResponse> AcceptAllFacebookRequestsRoutine(Dictionary<string, List<string>> data)
		{
			Dictionary<string, string> form = CreateForm(data, environment.SessionId);
			return RequestSender.CreateRequestToEndpoint(Endpoints.FACEBOOK_ACCEPT_ALL_REQUESTS, BackendRequestAction.Read, form);
		}

		protected virtual Wooroutine<RequestResponse> VerifyReceiptRoutine(Transaction transaction, Product product, ConfiguredProduct configuredProduct)
		{
			var data = new Dictionary<string, object>();
			// N2 formats with two decimals and group separators in the current culture, e.g.
			// 1234.5 becomes "1,234.50" under an English culture.
			data["price"] = product.priceAmount.ToString("N2");
			data["currency"] = product.currencyCode;
			data["product_id"] = transaction.productId;
			// Falls back to the product id when the transaction carries no transaction id.
			data["transaction_id"] = transaction.transactionId ?? transaction.productId;
			data["signature"] = transaction.signature;
			data["tracking_params"] = transaction.trackingData;
			data["receipt" + "_data"] = transaction.receiptInBase64;

			if (configuredProduct.salesConfig != null)
			{
				data["sale_id"] = configuredProduct.salesConfig.sale_id;
			}

			var form = CreateForm(data, environment.SessionId);
			return RequestSender.CreateRequestToEndpoint(Endpoints.IAP_VERIFY_RECEIPT, BackendRequestAction.Read, form);
		}

		protected virtual Wooroutine<RequestResponse> SceneHighscoresRoutine(string sceneId, List<string> friendsFbIds)
		{
			var data = new Dictionary<string, object>();
			data["friends"] = friendsFbIds;
			data["scene_id"] = sceneId;
			var form = CreateForm(data, environment.SessionId);

			return RequestSender.CreateRequestToEndpoint(Endpoints.HO_HIGHSCORES, BackendRequestAction.Read, form);
		}

		protected virtual Wooroutine<RequestResponse> StartSceneRoutine(string sceneId)
		{
			var data = new Dictionary<string, object>();
			data["scene_id"] = sceneId;
			data["time"] = PPTime.UtcNowEpoch;

			var form = CreateForm(data, environment.SessionId);

			return RequestSender.CreateRequestToEndpoint(Endpoints.HO_START, BackendRequestAction.ReadAndWrite, form);
		}

		protected virtual Wooroutine<RequestResponse> TournamentStartSceneRoutine(string tournamentId)
		{
			var data = new Dictionary<string, object>();
			data["tournament_id"] = tournamentId;
		
			var form = CreateForm(data, environment.SessionId);
			
			return RequestSender.CreateRequestToEndpoint(Endpoints.TOURNAMENT_HO_SCENE_START, BackendRequestAction.Write, form);
		}
		
		protected virtual Wooroutine<RequestResponse> TournamentFinishSceneRoutine(string tournamentId, int score)
		{
			var data = new Dictionary<string, object>();
			data["tournament_id"] = tournamentId;
			data["score"] = score;

			var form = CreateForm(data, environment.SessionId);
			
			return RequestSender.CreateRequestToEndpoint(Endpoints.TOURNAMENT_HO_SCENE_FINISH, BackendRequestAction.ReadAndWrite, form);
		}
		
		protected virtual Wooroutine<RequestResponse> TournamentHighscoresRoutine(string tournamentId, List<string> friendsFbIds)
		{
			var data = new Dictionary<string, object>();
			data["friends"] = friendsFbIds;
			data["tournament_id"] = tournamentId;
			var form = CreateForm(data, environment.SessionId);
			
			return RequestSender.CreateRequestToEndpoint(Endpoints.TOURNAMENT_HO_HIGHSCORES, BackendRequestAction.Read, form);
		}

		protected virtual Wooroutine<RequestResponse> TournamentResultRoutine(int tournamentId, List<string> friendIds)
		{
			// Unlike the other tournament calls, this one takes an integer id and a typed request
			// object instead of a dictionary.
			var data = new TournamentResultsRequestData();
			data.tournament_id = tournamentId;
			data.friends = friendIds;
			var form = CreateForm(data, environment.SessionId);
			return RequestSender.CreateRequestToEndpoint(Endpoints.TOURNAMENT_RESULTS, BackendRequestAction.Write, form);
		}
		
		protected virtual Wooroutine<RequestResponse> RedeemGiftRoutine(string giftId)
		{
			var redeemDict = new Dictionary<string, string>();
			redeemDict["code"] = giftId;
			var form = CreateForm(redeemDict, environment.SessionId);
			
			return RequestSender.CreateRequestToEndpoint(Endpoints.REDEEM_GIFT, BackendRequestAction.Read, form);
		}

		/// <summary>
		/// Builds the flat string dictionary every form-based request sends. Keys are written in
		/// the order device_id, data and sig, session_id, extra fields, abtest, and later writes
		/// win, so an extra field named sig or session_id replaces the computed one. Any non-null
		/// data object is serialized with JsonMapper and signed with the session id, which may be
		/// null.
		/// </summary>
		Dictionary<string, string> CreateForm(object
		 data = null, string sessionId = null, Dictionary<string, string> additionalFields = null)
		{
			Dictionary<string, string> form = new Dictionary<string, string>();
			form["device_id"] = Alsanor.DeviceInfo.DeviceId.uniqueIdentifier;

			if (data != null)
			{
				string jsonData = JsonMapper.ToJson(data);
				// For HOSceneFinishData only, every occurrence of __eventHack__ in the JSON text
				// is replaced by event before signing, so the signature covers the rewritten text.
				if (data is HOSceneFinishData)
					jsonData = jsonData.Replace("__eventHack__", "event");
				form["data"] = jsonData;
				form["sig"] = SignatureProvider.GetDataSignature(jsonData, sessionId);
			}

			if (!String.IsNullOrEmpty(sessionId))
				form["session_id"] = sessionId;

			if (additionalFields != null)
			{
				foreach (var entry in additionalFields)
				{
					form[entry.Key] = entry.Value;
				}
			}

			// A/B test overrides are forwarded only on CI or staging configs, and only when at
			// least one is stored.
			if (environment.Config.IsCI || environment.Config.IsStaging)
			{
				Dictionary<string,string> abTests = playerPrefsService.Data.debugInfo.abtests;
				
				if (abTests.Count > 0)
				{
					// Entries become key:value pairs joined by pipes, e.g. {color:red, size:2}
					// gives "color:red|size:2" in the dictionary's enumeration order.
					var serializedAbtests = string.Join(
						"|",
						abTests.Select(abtest => abtest.Key + ":" + abtest.Value).ToArray()
					);
					
					form["abtest"] = serializedAbtests;
				}
			}
			return form;
		}
	}
}
