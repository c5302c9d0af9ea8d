/*
 * Handles error reports from ErrorAnalytics. It adjusts each parsed report's severity, class and
 * metadata, then reacts in one of three ways: a maintenance page, a localized native popup
 * followed by a game restart, or a popup followed by quitting. Init registers the service with
 * ErrorAnalytics both as the report updater and as the exception callback. The popup coroutines
 * share the isNativePopupOpen flag, so only one popup is on screen at a time, and Reset clears
 * that flag. Type checks go through GetExceptionType, which falls back to the report's class name
 * when no exception object is attached.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Net;
using System.Reflection;
using System.Text.RegularExpressions;
using PearlsPeril.Backend;
using PearlsPeril.Environment;
using PearlsPeril.GameState;
using PearlsPeril.GameStateServices;
using PearlsPeril.Localization;
using Alsanor.Coroutines;
using Alsanor.Downloads;
using Alsanor.MinMVC;
using Alsanor.Services.ErrorAnalytics;
using Alsanor.UnityFramework;
using Alsanor.UguiExtensions.UnityResources;
using PearlsPeril.Logging;

namespace PearlsPeril.Shared
{
	public class ErrorService : AService, IParsedExceptionUpdater
	{
		[Inject]
		public IEnvironment environment;

		[Inject]
		public ILocalizationService localizationService;

		[Inject]
		public TrackingService trackingService;

		[Inject]
		public IPlayerPrefsService playerPrefsService;

		[Inject]
		public IGameStateService gameStateService;

		[Inject]
		public IAuthenticationService authenticationService;

		[Inject]
		public IWooroutineRunner wooroutineRunner;

		[Inject]
		public IPPTime ppTime;

		[Inject]
		public ISceneManager sceneManager;

		[Inject]
		public PPDownloadService ppDownloadService;

		[Inject]
		public IUnityResources resources;

		/// <summary>
		/// Set while a popup from ShowNativeErrorPopup is pending or visible. Any other popup
		/// request spins on it until the popup's button click clears it.
		/// </summary>
		private bool isNativePopupOpen;

		/// <summary>
		/// Maps short exception type names to types, so reports that carry only a class name can
		/// still be resolved. Names not listed here fall back to an assembly lookup in
		/// GetTypeFromString.
		/// </summary>
		private static readonly Dictionary<string, Type> typeToString = new Dictionary<string, Type>
		{
			{ typeof(WWWNotConnectedException).Name, typeof(WWWNotConnectedException) },
			{ typeof(WWWTimeoutException).Name, typeof(WWWTimeoutException) },
			{ typeof(WWWErrorException).Name, typeof(WWWErrorException) },
			{ typeof(WWWGetResultException).Name, typeof(WWWGetResultException) },
			{ typeof(AssetBundleCacheException).Name, typeof(AssetBundleCacheException) }
		};

		public void Init()
		{
			const bool defaultUploadSetting = true;
			// Cleared on init as well as in Reset, because while the flag is set every later popup
			// request waits indefinitely.
			isNativePopupOpen = false;

			ErrorAnalytics.Init(environment.Config.sbsId, 70, defaultUploadSetting, Alsanor.Core.Utilities.SDKHostUtil.CreateHost("EAHost"), true);
			ErrorAnalytics.SetParsedExceptionUpdater(this);
			ErrorAnalytics.SetExceptionCallback(ShowExceptionErrorPopup);
		}

		[Cleanup]
		public override void Reset()
		{
			isNativePopupOpen = false;
		}

		/// <summary>
		/// Chooses the reaction to a report. Maintenance shows the maintenance page and an asset
		/// bundle cache failure shows a popup and quits. Anything else shows a popup and restarts,
		/// unless it is the scene cleanup message about spawning from OnDestroy. The popup paths
		/// run as coroutines, so this callback returns before the popup appears.
		/// </summary>
		private void ShowExceptionErrorPopup(Alsanor.Services.ErrorAnalytics.Internal.ParsedException pex)
		{
			// Only reports that carry an exception object are echoed to the Unity console.
			if (pex.exception != null)
			{
				LogExceptionToConsole(pex);
			}

			if (GetExceptionType(pex) == typeof(MaintenanceException))
			{
				BootstrapRoot.ShowMaintenancePage();
			}
			else if (GetExceptionType(pex) == typeof(AssetBundleCacheException))
			{
				HandleAssetBundleCacheException(pex);
			}
			else if (ShouldShowPopupAndRestart(pex))
			{
				wooroutineRunner.StartCoroutine(HandleAndShowErrorMessageRoutine(pex));
			}
		}

		private void LogExceptionToConsole(Alsanor.Services.ErrorAnalytics.Internal.ParsedException pex)
		{
			// Logged as a warning, and only in the editor or in non-production builds.
			// UpdateSeverity matches the same "EXCEPTION (...) HAPPENED >>>" prefix and sets
			// severity None on any report whose class contains it.
			if (UnityEngine.Application.isEditor || !environment.Config.IsProduction)
			{
				var exception = string.Format("EXCEPTION ({0}) HAPPENED >>> {1}: {2}\nMetaData: {3}\nStackTrace: {4}",
					pex.severity,
					pex.errorClass,
					pex.errorMessage,
					PanelServerError.GetMetaAsText(pex.meta),
					pex.stackTrace);

				UnityEngine.Debug.LogWarning(exception);
			}
		}

		/// <summary>
		/// That message gets no popup and no restart; UpdateSeverity also lowers it to Warning.
		/// </summary>
		private bool ShouldShowPopupAndRestart(Alsanor.Services.ErrorAnalytics.Internal.ParsedException ex)
		{
			return !IsGameObjectSpawningOnDestroyProblem(ex.errorMessage);
		}


		/// <summary>
		/// These checks are case-sensitive substring tests. They run on the joined class, message
		/// and metadata text in HandleAndShowErrorMessageRoutine, and, for gamestate conflicts, on
		/// errorMessage alone in UpdateSeverity.
		/// </summary>
		private bool IsGamestateConflict(string message)
		{
			return message.Contains("invalid session token");
		}

		private bool IsOutdatedClient(string message)
		{
			return message.Contains("outdated client");
		}

		private bool IsPasswordMismatch(string message)
		{
			return message.Contains("password mismatch");
		}

		private bool IsUserNotFound(string message)
		{
			return message.Contains("user not found");
		}

		/// <summary>
		/// A prefix match, so text appended after this sentence still counts.
		/// </summary>
		private bool IsGameObjectSpawningOnDestroyProblem(string message)
		{
			return message.StartsWith("Some objects were not cleaned up when closing the scene. (Did you spawn new GameObjects from OnDestroy?)");
		}

		/// <summary>
		/// Records the crash time first, so the next report's last_forced_restart_ago measures from
		/// this point. Checks run in order and the first match wins, with connection issues tested
		/// before the server messages. Example: a report containing "invalid session token" shows
		/// the other-device popup and then restarts. Password mismatch and user not found both go
		/// through HandlePasswordMismatch without a popup. In CI builds, unmatched reports show the
		/// debug panel instead of the generic popup. Every branch ends in RestartGame.
		/// </summary>
		private IEnumerator HandleAndShowErrorMessageRoutine(Alsanor.Services.ErrorAnalytics.Internal.ParsedException pex)
		{
			PlayerPrefsService.LastManagedCrash = ppTime.UtcNow;

			// Metadata text is included so that markers carried only in metadata, such as a web
			// result body, also match.
			string errorText = pex.errorClass + pex.errorMessage + PanelServerError.GetMetaAsText(pex.meta);

			if (WWWUtils.IsConnectionIssue(errorText))
			{
				yield return ShowNativeErrorPopup("alert.not_connected.title", "alert.not_connected.desc", "alert.not_connected.button");
			}
			else if (IsGamestateConflict(errorText))
			{
				yield return ShowNativeErrorPopup("alert.android.other_device.title", "alert.android.other_device.desc", "popup.error.button_label");
			}
			else if (IsOutdatedClient(errorText))
			{
				yield return ShowNativeErrorPopup("popup.android.outdated_client.title", "popup.android.outdated_client.description", "popup.android.outdated_client.button");
			}
			else if (IsPasswordMismatch(errorText))
			{
				yield return HandlePasswordMismatch();
			}
			else if (IsUserNotFound(errorText))
			{
				yield return HandlePasswordMismatch();
			}
			else if (environment.Config.IsCI)
			{
				yield return ShowDebugErrorPopup(pex);
			}
			else
			{
				yield return ShowNativeErrorPopup("popup.android.outdated_client.title", "popup.android.exception.description", "popup.android.outdated_client.button");
			}
			// finally restart game for every other problem
			RestartGame();
		}

		private void HandleAssetBundleCacheException(Alsanor.Services.ErrorAnalytics.Internal.ParsedException pex)
		{
			wooroutineRunner.StartCoroutine(ShowAssetBundleErrorPopupAndQuit());
		}

		/// <summary>
		/// Unlike other errors, this one quits the application once the popup is dismissed instead
		/// of restarting.
		/// </summary>
		private IEnumerator ShowAssetBundleErrorPopupAndQuit()
		{
			yield return ShowNativeErrorPopup
				(
					"popup.android.outdated_client.title",
					"popup.asset_bundle_cache_error.description",
					"ios.quit"
				);

			UnityEngine.Application.Quit();
		}

		/// <summary>
		/// Waits for any other native popup to close and then claims the flag, so concurrent errors
		/// queue instead of stacking popups. The game's time scale is zero while the popup is up.
		/// This routine keeps running because yield return null advances per frame regardless of
		/// time scale. Only the popup's button click releases the flag, after which the time scale
		/// is restored to 1.
		/// </summary>
		private IEnumerator ShowNativeErrorPopup(string titleKey, string descKey, string buttonKey)
		{
			while(isNativePopupOpen)
			{
				yield return null;
			}
			isNativePopupOpen = true;

			// After an error the regular localization may not be set up yet, and the GetText calls
			// below depend on it.
			if (!localizationService.IsInitialized)
			{
				yield return wooroutineRunner.StartCoroutine(CreateIndependentLocalizationService());
			}

			// Tracked under the description key, which distinguishes the popup variants.
			trackingService.TrackError("error_popup", descKey);

			UnityEngine.Time.timeScale = 0f;
			var sceneLoadRoutine = sceneManager.LoadSceneAndAwaitInitialization<GenericNotificationPopupRoot>();
			// The popup is filled in only when its scene finishes loading; the wait loop below
			// keeps running meanwhile.
			sceneLoadRoutine.OnComplete += routine => {
				var popup = routine.ReturnValue;
				var parameters = new GenericNotificationPopupParameters(titleText: localizationService.GetText(titleKey),
				                                                        bodyText: localizationService.GetText(descKey),
				                                                        leftButtonText: localizationService.GetText(buttonKey),
				                                                        windowMode: GenericNotificationPopupParameters.WindowMode.Dialog);
				popup.Show(parameters);
				// Any button index ends the wait.
				popup.buttonClickedSignal.AddListener (i => isNativePopupOpen = false);
			};

			while(isNativePopupOpen)
			{
				yield return null;
			}
			UnityEngine.Time.timeScale = 1f;
		}

		/// <summary>
		/// Loads the general localization bundle, preferring the bundled version. It initializes
		/// localizationService from the entry whose name contains the two-letter language code plus
		/// ".json", for example "en.json" for English. If loading or parsing throws, Init still
		/// runs with an empty dictionary.
		/// </summary>
		private IEnumerator CreateIndependentLocalizationService()
		{
			// since we destroy the complete app on error, there could be no localizationService initialized

			const string fileName = "locale/general.localization";
			var language = localizationService.DetermineLanguage();
			var request = ppDownloadService.LoadAssets(fileName.YieldOnItem(), cacheData: true, forceReload: false, versionMode: AssetVersionMode.UseBundledVersionPrimarily);
			yield return request;

			Dictionary<string, string> dict;
			try
			{
				var bundle = request.GetAssetBundle(fileName);
				var json = bundle.LoadWithContainsPattern<UnityEngine.TextAsset>(language.ToTwoLetterIsoCode() + ".json").text;
				dict = PPAdapters.Json.ToObject<Dictionary<string, string>>(json);
			}
			catch
			{
				dict = new Dictionary<string, string>();
			}

			request.Unload(true);
			localizationService.Init(dict, true);
		}

		private void LoadLocalizationFromResources()
		{
			const string name = "locale/general.localization";

			var textAsset = resources.Load<UnityEngine.TextAsset>(name);
			if (textAsset != null)
			{
				var bytes = textAsset.bytes.Clone() as byte[];
				var request = UnityEngine.AssetBundle.LoadFromMemoryAsync(bytes);
				var lang = localizationService.DetermineLanguage();
				var languageFilename = lang.ToTwoLetterIsoCode() + ".json";
				var textAssetLanguage = request.assetBundle.LoadWithContainsPattern<UnityEngine.TextAsset>(languageFilename);
				var dict = PPAdapters.Json.ToObject<Dictionary<string, string>>(textAssetLanguage.text);
				localizationService.Init(dict, true);
			}
			else
			{
				trackingService.TrackError("local_localization_missing_WebGL", "Localization could not be loaded from resources on WebGL");
			}
		}

		/// <summary>
		/// Used only in CI. Loads the error UI scene, shows the full report on its error panel, and
		/// waits until that scene is destroyed before the caller restarts.
		/// </summary>
		private IEnumerator ShowDebugErrorPopup(Alsanor.Services.ErrorAnalytics.Internal.ParsedException pex)
		{
			trackingService.TrackError("error_popup", "debug popup");

			var errorPopup = sceneManager.LoadSceneAndAwaitInitialization<ErrorUIRoot>();
			yield return errorPopup;

			errorPopup.ReturnValue.errorPanel.Show(pex);
			yield return errorPopup.ReturnValue.onDestroyedSignal.Await();
		}

		/// <summary>
		/// Acts only when a Facebook account is stored. It calls UpdateAuth with the Facebook auth,
		/// the current user id and null, then waits for the logout. Without a Facebook account
		/// nothing happens before the restart.
		/// </summary>
		private IEnumerator HandlePasswordMismatch()
		{
			if(playerPrefsService.FacebookAuth.hasAccount)
			{
				playerPrefsService.UpdateAuth(playerPrefsService.FacebookAuth, playerPrefsService.Auth.userId, null);
				yield return authenticationService.Logout(false);
			}
		}

		private static void RestartGame()
		{
			BootstrapRoot.Restart();
		}

		/// <summary>
		/// Order matters here. UpdateSeverity and UpdateErrorClass both resolve the type from
		/// errorClass when no exception object is attached, and UpdateErrorClass can overwrite
		/// errorClass, so severity is set first. AddMetaData then replaces any metadata already on
		/// the report.
		/// </summary>
		public void UpdateParsedException(Alsanor.Services.ErrorAnalytics.Internal.ParsedException pex)
		{
			UpdateSeverity(pex);
			UpdateErrorClass(pex);
			AddMetaData(pex);
		}

		/// <summary>
		/// Reports with the "[EGL]" class prefix, the listed EGL message markers or the
		/// console-echo prefix get severity None and skip the type mapping. Maintenance, network
		/// and cache types get Info, Warning or Error. Every other type, including the Exception
		/// fallback, gets Fatal. For results below Fatal in the enum's order, gamestate conflicts
		/// and the scene cleanup message are then set to Warning.
		/// </summary>
		private void UpdateSeverity(Alsanor.Services.ErrorAnalytics.Internal.ParsedException pex)
		{
			var ignoreException = pex.errorClass.Trim().StartsWith("[EGL]")
				|| pex.errorMessage.Contains("EGL_BAD_NATIVE_WINDOW")
				|| pex.errorMessage.Contains("EGL_BAD_SURFACE");

			ignoreException |= Regex.IsMatch(pex.errorClass, @"EXCEPTION \(.*\) HAPPENED >>>");

			if (ignoreException)
			{
				pex.severity = ErrorAnalytics.LogSeverity.None;
				return;
			}

			var exceptionType = GetExceptionType(pex);

			if (exceptionType == typeof(MaintenanceException))
			{
				pex.severity = ErrorAnalytics.LogSeverity.Info;
			}
			else if (exceptionType == typeof(HtmlRespsonseException))
			{
				pex.severity = ErrorAnalytics.LogSeverity.Error;
			}
			else if (exceptionType == typeof(WWWNotConnectedException))
			{
				pex.severity = ErrorAnalytics.LogSeverity.Info;
			}
			else if (exceptionType == typeof(WWWTimeoutException))
			{
				pex.severity = ErrorAnalytics.LogSeverity.Warning;
			}
			else if (exceptionType == typeof(WWWErrorException))
			{
				pex.severity = ErrorAnalytics.LogSeverity.Error;
			}
			else if (exceptionType == typeof(WWWResultException))
			{
				pex.severity = ErrorAnalytics.LogSeverity.Error;
			}
			else if (exceptionType == typeof(AssetBundleCacheException))
			{
				pex.severity = ErrorAnalytics.LogSeverity.Error;
			}
			else
			{
				pex.severity = ErrorAnalytics.LogSeverity.Fatal;
			}

			if (pex.severity < ErrorAnalytics.LogSeverity.Fatal)
			{
				//downgrade reports for gamestate conflicts
				if (IsGamestateConflict(pex.errorMessage))
				{
					pex.severity = ErrorAnalytics.LogSeverity.Warning;
				}

				if (pex.severity < ErrorAnalytics.LogSeverity.Fatal)
				{
					if (IsGameObjectSpawningOnDestroyProblem(pex.errorMessage))
					{
						pex.severity = ErrorAnalytics.LogSeverity.Warning;
					}
				}
			}
		}

		/// <summary>
		/// An attached exception object takes precedence; otherwise the type is looked up from
		/// errorClass. The result is never null, because GetTypeFromString falls back to Exception.
		/// </summary>
		private Type GetExceptionType(Alsanor.Services.ErrorAnalytics.Internal.ParsedException pex)
		{
			Type exType = pex.exception == null
				? GetTypeFromString(pex.errorClass)
				: pex.exception.GetType();

			return exType;
		}

		/// <summary>
		/// Names in the table resolve first. Other names are tried as full type names in the
		/// executing assembly, so types absent from the table, such as MaintenanceException,
		/// resolve only when errorClass holds the namespace-qualified name. When neither lookup
		/// finds a type, Exception is returned, which UpdateSeverity maps to Fatal.
		/// </summary>
		private Type GetTypeFromString(string typeAsString)
		{
			Type exType = null;
			var result = typeToString.TryGetValue(typeAsString, out exType);
			if (!result)
			{
				//make it throwable in exception handling - obfuscation etc. pp
				try
				{
					exType = Assembly.GetExecutingAssembly().GetType(typeAsString);
				}
				finally
				{
					//dont return null
					exType = exType ?? typeof (Exception);
				}
			}
			return exType;
		}

		/// <summary>
		/// For a WWWErrorException the message moves into errorClass and the message is emptied.
		/// The report's class then carries the error text instead of the shared type name.
		/// </summary>
		private void UpdateErrorClass(Alsanor.Services.ErrorAnalytics.Internal.ParsedException pex)
		{
			var exType = GetExceptionType(pex);
			var isWWWErrorException = exType == typeof(WWWErrorException);

			if (isWWWErrorException)
			{
				//put the message into the class field in case of a www.error
				pex.errorClass = pex.errorMessage;
				pex.errorMessage = string.Empty;
			}
		}

		private void AddMetaData(Alsanor.Services.ErrorAnalytics.Internal.ParsedException pex)
		{
			// The assignment replaces the report's meta dictionary rather than adding to it.
			pex.meta = CreateMetaData(pex.exception);

			if (environment.Config.IsCI)
			{
				CreateGameStateGist(pex);
			}
		}

		/// <summary>
		/// Adds user_id from the stored auth and the hour part of the UTC offset (an offset of 5:30
		/// gives 5). It also adds the seed of PPAdapters.Random, followed by any web exception
		/// details.
		/// </summary>
		private Dictionary<string, object> CreateMetaData(Exception exception)
		{
			var newMetadata = new Dictionary<string, object>();

			newMetadata["last_forced_restart_ago"] = LastForcedRestartAgo();
			newMetadata["user_id"] = playerPrefsService.Auth.userId;
			newMetadata["utc_offset_hours"] = ppTime.GetUtcOffset().Hours;
			newMetadata["random_seed"] = PPAdapters.Random.Seed;

			AddWwwExceptionToDictionary(exception, newMetadata);
			return newMetadata;
		}

		/// <summary>
		/// Adds url and error for any WWWException, result only when it is non-null, and progress
		/// for timeouts. It then copies every entry of the exception's Data collection under the
		/// key's ToString. Data entries are written last, so a Data key named "url" overwrites the
		/// value added above. A null exception adds nothing.
		/// </summary>
		public static void AddWwwExceptionToDictionary(Exception exception, Dictionary<string, object> newMetadata)
		{
			if (exception != null)
			{
				if (exception is WWWException)
				{
					var ex = (WWWException)exception;
					newMetadata["url"] = ex.url;
					newMetadata["error"] = ex.error;
					if (ex.result != null)
					{
						newMetadata["result"] = ex.result;
					}

					if (ex is WWWTimeoutException)
					{
						newMetadata["progress"] = ((WWWTimeoutException)ex).progress;
					}
				}

				foreach (var key in exception.Data.Keys)
				{
					newMetadata[key.ToString()] = exception.Data[key];
				}
			}
		}

		/// <summary>
		/// Time since the crash recorded in HandleAndShowErrorMessageRoutine, formatted by
		/// TimeSpan.ToString; for example, "01:30:00" after ninety minutes.
		/// </summary>
		private string LastForcedRestartAgo()
		{
			return ppTime.UtcNow.Subtract(PlayerPrefsService.LastManagedCrash).ToString();
		}

		/// <summary>
		/// Serializes the game data and posts it as a non-public gist through the GitHub gists API,
		/// using the user id as the file name. It then stores the raw file address, built from the
		/// returned id and first history version, in meta["gamestate"]. The upload is synchronous
		/// through WebClient. Any failure, including an empty history list, is swallowed so that
		/// report handling continues.
		/// </summary>
		private void CreateGameStateGist(Alsanor.Services.ErrorAnalytics.Internal.ParsedException pex)
		{
			if (gameStateService != null && gameStateService.GameData != null)
			{
				try
				{
					var gameStateAsString = PPAdapters.Json.ToJson(gameStateService.GameData);

					var gistData = new Dictionary<string, object> 
					{
						{ "public", false },
						{ "files", new Dictionary<string, object> { { 
								playerPrefsService.Auth.userId, new Dictionary<string, object> { { 
										"content", gameStateAsString
									} 
								} 
							} 
						} }
					};
					var jsonString = PPAdapters.Json.ToJson(gistData);

					using (var webClient = new WebClient())
					{
						// The GitHub API rejects requests that carry no User-Agent header.
						webClient.Headers["User-Agent"] = "PPClient";
						const string url = "https://api.github.com/gists";
						var response = webClient.UploadString(url, jsonString);

						var gist = PPAdapters.Json.ToObject<GistResponse>(response);
						pex.meta["gamestate"] = string.Format("https://gist.githubusercontent.com/anonymous/{0}/raw/{1}/{2}", gist.id, gist.history[0].version, playerPrefsService.Auth.userId);
					}
				}
				catch
				{ 
					//do not propagate gist creation errors, we don't need them
				}
			}
		}
	}

	/// <summary>
	/// Only the fields needed to build the raw gist address are read from the response.
	/// </summary>
	public class GistResponse
	{
		public string id;
		public List<GistHistory> history;
	}

	public class GistHistory
	{
		public string version;
	}
}
