/*
 * Wraps the real backend routines so that each call can be answered from a JSON file loaded from
 * Resources instead of the network. The constructor decides mocking once: with a file name it
 * deserializes the file into MockedResponses, without one it keeps an empty set and mocking stays
 * off. Each override asks MockResponse or MockSimpleResponse for a canned Wooroutine and, when
 * that returns null, falls through to the base method, so a file can mock some endpoints and leave
 * the rest live.
 */
using System.Collections.Generic;

using UnityEngine;

using Alsanor.Coroutines;
using Alsanor.Services.InAppPurchase;
using Alsanor.LitJSON;

using PearlsPeril.Config;
using PearlsPeril.Environment;
using PearlsPeril.GameState;
using PearlsPeril.GameStateServices;
using PearlsPeril.Shared;

namespace PearlsPeril.Backend
{
	public class MockableBackendService : BackendService
	{
		readonly bool isMocking;
		MockedResponses responses;

		public MockableBackendService(string fileName = null)
		{
			isMocking = fileName != null;

			if (isMocking)
			{
				// The name is a Resources path, and each MockedResponses field is filled from the
				// JSON key of the same name; a key missing from the file leaves its field null,
				// which sends that call to the real backend.
				var mockedJsonResponse = Resources.Load<TextAsset>(fileName).text;
				responses = JsonMapper.ToObject<MockedResponses>(mockedJsonResponse);
			}
			else
			{
				responses = new MockedResponses();
			}
		}

		protected override Wooroutine<RequestResponse> InitRoutine()
		{
			// When a mocked entry exists the base method never runs, so no form is built, signed
			// or sent.
			return MockResponse(responses.init) ?? base.InitRoutine();
		}

		protected override Wooroutine<RequestResponse> SetupRoutine(string userId)
		{
			return MockResponse(responses.setup) ?? base.SetupRoutine(userId);
		}

		protected override Wooroutine<RequestResponse> BootstrapRoutine(string clientVersion, string userId)
		{
			return MockResponse(responses.bootstrap) ?? base.BootstrapRoutine(clientVersion, userId);
		}

		protected override Wooroutine<RequestResponse> StartRoutine()
		{
			return MockResponse(responses.start) ?? base.StartRoutine();
		}

		protected override Wooroutine<RequestResponse> FacebookInitRoutine(string facebookId, string facebookToken, string deviceUserId)
		{
			return MockResponse(responses.facebookInit) ?? base.FacebookInitRoutine(facebookId, facebookToken, deviceUserId);
		}

		protected override Wooroutine<RequestResponse> FacebookSetupRoutine(string facebookId)
		{
			return MockResponse(responses.facebookSetup) ?? base.FacebookSetupRoutine(facebookId);
		}

		protected override Wooroutine<RequestResponse> CallRoutine(string endPoint, BackendRequestAction backendRequestAction)
		{
			// All three CallRoutine overloads share the single call entry, so one mocked result
			// answers every generic call whatever the endpoint.
			return MockSimpleResponse(responses.call) ?? base.CallRoutine(endPoint, backendRequestAction);
		}

		protected override Wooroutine<RequestResponse> CallRoutine(string endPoint, BackendRequestAction backendRequestAction, IDataTemplate data)
		{
			return MockSimpleResponse(responses.call) ?? base.CallRoutine(endPoint, backendRequestAction, data);
		}

		protected override Wooroutine<RequestResponse> CallRoutine(string endPoint, BackendRequestAction backendRequestAction, Dictionary<string, string> form)
		{
			return MockSimpleResponse(responses.call) ?? base.CallRoutine(endPoint, backendRequestAction, form);
		}

		protected override Wooroutine<RequestResponse> SyncRoutine(string accountType, string deviceUserId)
		{
			return MockResponse(responses.sync) ?? base.SyncRoutine(accountType, deviceUserId);
		}

		protected override Wooroutine<RequestResponse> GetBackendFacebookFriendsRoutine(List<string> friendsFbIds)
		{
			return MockResponse(responses.facebookFriends) ?? base.GetBackendFacebookFriendsRoutine(friendsFbIds);
		}
		
		protected override Wooroutine<RequestResponse> PrepareFacebookRequestRoutine(string requestType, string spec = null)
		{
			return MockResponse(responses.facebookRequestPrepare) ?? base.PrepareFacebookRequestRoutine(requestType, spec);
		}

		protected override Wooroutine<RequestResponse> CreateFacebookRequestRoutine(string requestType, string[] receivers, string spec = null)
		{
			return MockResponse(responses.facebookRequestCreate) ?? base.CreateFacebookRequestRoutine(requestType, receivers, spec);
		}
		
		protected override Wooroutine<RequestResponse> AcceptAllFacebookRequestsRoutine(Dictionary<string, List<string>> data)
		{
			return MockResponse(responses.facebookAcceptAllRequests) ?? base.AcceptAllFacebookRequestsRoutine(data);
		}
		
		protected override Wooroutine<RequestResponse> VerifyReceiptRoutine(Transaction transaction, Product product, ConfiguredProduct configuredProduct)
		{
			return MockResponse(responses.verifyReceipt) ?? base.VerifyReceiptRoutine(transaction, product, configuredProduct);
		}

		protected override Wooroutine<RequestResponse> SceneHighscoresRoutine(string sceneId, List<string> friendsFbIds) {
			return MockResponse (responses.hoSceneHighscore) ?? base.SceneHighscoresRoutine (sceneId, friendsFbIds);
		}

		protected override Wooroutine<RequestResponse> TournamentResultRoutine(int tournamentId, List<string> friendIds)
		{
			return MockResponse(responses.tournamentResults) ?? base.TournamentResultRoutine(tournamentId, friendIds);
		}

		/// <summary>
		/// Returns null when not mocking or when this endpoint has no entry; otherwise serializes
		/// the canned object back to JSON and wraps it in a RequestResponse with fixed literal URL
		/// and request text, so consumers parse it like a real body.
		/// </summary>
		Wooroutine<RequestResponse> MockResponse(object data)
		{
			if (!isMocking || data == null)
				return null;

			string json = JsonMapper.ToJson(data);
			RequestResponse response = new RequestResponse("anyURL", "request data") { response = json };
			return new Wooroutine<RequestResponse>(response);
		}

		Wooroutine<RequestResponse> MockSimpleResponse(SimpleResponse data)
		{
			if (!isMocking || data == null)
				return null;

			// The body comes from bool.ToString, so the text is "True" or "False" with a capital
			// letter rather than JSON.
			RequestResponse response = new RequestResponse("anyURL", "{}") { response = data.result.ToString() };
			return new Wooroutine<RequestResponse>(response);
		}
	}

	/// <summary>
	/// One optional canned response per mockable routine; routines without a field here, such as
	/// starting a scene or redeeming a gift, are not overridden and so always go to the backend.
	/// </summary>
	class MockedResponses
	{
		public InitResponse init;
		public ServerGameData setup;
		public BootstrapResponse bootstrap;
		public ServerGameData start;
		public SimpleResponse call;
		public ServerGameData sync;
		
		public FacebookInitResponse facebookInit;
		public FacebookSetupResponse facebookSetup;
		public FBBackEndUsersResponse facebookFriends;
		public FBRequestPrepareResponse facebookRequestPrepare;
		public StatusResponse facebookRequestCreate;
		public AcceptAllRequestsResponse facebookAcceptAllRequests;
		public VerifyReceiptResponse verifyReceipt;
		public HOSceneHighscoreResponse hoSceneHighscore;
		public TournamentResultsResponseData tournamentResults;
	}

	class SimpleResponse
	{
		/// <summary>
		/// Defaults to true, so an empty call object in the file yields "True".
		/// </summary>
		public bool result = true;
	}
}
