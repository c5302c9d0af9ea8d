/*
 * Loads one patched JSON document into a Config object and serves typed sections of it by
 * reflection. Each section is a Config field holding a dictionary from variant name to value. A
 * lookup picks the variant assigned by the active A/B tests and falls back to the standard one.
 * Field values are cached by name, and Init or Load clears the cache when they replace the config,
 * so one of them must finish before any Get.
 */
using Alsanor.Coroutines;
using Alsanor.MinMVC;
using Alsanor.UnityFramework;
using Alsanor.Downloads;
using PearlsPeril.Shared;
using System.IO;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Linq;
using PearlsPeril.Island;
using UnityEngine;
using Alsanor.Lambda.Control.Concurrent;
using System;

namespace PearlsPeril.Config
{
	public class ConfigService : IConfigService
	{
		private const string CONFIG_RELATIVE_PATH = "config/config_patched.json";
		private const string DEFAULT_FIELD = "standard";

		private Dictionary<string, string> abTests;
		private Config config;
		/// <summary>
		/// Maps a requested type to the Config field whose dictionary holds it; unlike the value
		/// cache, it is kept across reloads.
		/// </summary>
		private Dictionary<MemberInfo, string> configFileNameMap = new Dictionary<MemberInfo, string>(); 
		private Dictionary<string, object> fieldNameToConfigMap = new Dictionary<string, object>();

		[Inject]
		public PPDownloadService ppDownloadService;

		[Inject]
		public IWooroutineRunner wooroutineRunner;

		protected string PatchConfigJson(string configJson)
		{
			// Plain text replacement over the whole document renames these quoted words in values
			// as well as keys; "default" becomes the standard variant key.
			configJson = configJson.Replace("\"default\"", "\"standard\"");
			configJson = configJson.Replace("\"lock\"", "\"badge_lock\"");

			return configJson;
		}

		public void ApplyABTests(Dictionary<string, string> activeABTests)
		{
			abTests = activeABTests;
		}

		public T Get<T>() where T : class
		{
			string name = GetName<T>();
			return Get<T>(name);
		}

		public T Get<T>(string fileName) where T : class
		{
			string configName = Path.GetFileNameWithoutExtension(fileName);
			T configValue = GetConfigValue<T>(configName);
			return configValue;
		}

		/// <summary>
		/// Takes the first public Config field typed exactly Dictionary&lt;string, T&gt;; if none
		/// exists, nothing is cached and the final indexer throws KeyNotFoundException.
		/// </summary>
		private string GetName<T>()
		{
			Type configType = typeof(T);

			if (!configFileNameMap.ContainsKey(configType))
			{
				FieldInfo[] fields = config.GetType().GetFields();
				Type dictionaryType = typeof(Dictionary<string, T>);
				foreach (FieldInfo field in fields)
				{
					if (field.FieldType == dictionaryType)
					{
						configFileNameMap[configType] = field.Name;
						break;
					}
				}
			}

			return configFileNameMap[configType];
		}

		public string GetSecure<T>()
		{
			return string.Empty;
		}

		public bool Has(string fileName)
		{
			if (config == null)
			{
				return false;
			}

			string configName = Path.GetFileNameWithoutExtension(fileName);
			return fieldNameToConfigMap.ContainsKey(configName) || config.GetType().GetField(configName) != null;
		}

		public bool HasConfig<T>()
			where T : class
		{
			if (config == null)
			{
				return false;
			}

			string configName = Path.GetFileNameWithoutExtension(GetName<T>());
			if (!Has(configName))
			{
				return false;
			}

			Dictionary<string, T> configs = config.GetType().GetField(configName).GetValue(config) as Dictionary<string, T>;
			T value;
			// True only when the field holds a Dictionary<string, T> with a non-null value under
			// the current variant.
			return configs != null && configs.TryGetValue(GetVariantForConfig(configName), out value) && value != null;
		}

		public void Init(string configJson)
		{
			config = CreateConfigData(configJson);
			fieldNameToConfigMap.Clear();
		}
			
		public Coroutine Load(string url)
		{
			return wooroutineRunner.StartCoroutine(LoadRoutine(url, CONFIG_RELATIVE_PATH));
		}

		protected IEnumerator LoadRoutine(string currentConfigUrl, string relativePath)
		{
			LoadUrl loadUrl = new LoadUrl(relativePath, currentConfigUrl);
			LoadRequest request = ppDownloadService.LoadAssets(loadUrl.YieldOnItem(), true, false, AssetVersionMode.UseServerVersionPrimarily);

			yield return request;

			// On failure, the first failure's exception is dispatched and the routine never
			// resumes past this point.
			if (request.IsFailed)
			{
				yield return request.Failures.First().wooroutine.DispatchExceptionAndYieldForever(ex => Async.DispatchException(ex));
			}

			// Parsing runs off the main thread; CreateConfigData itself assigns config, and the
			// cache is cleared only after this routine resumes.
			Wooroutine<Config> configWoo = wooroutineRunner.StartWooroutineThread(() => CreateConfigData(request.GetString(CONFIG_RELATIVE_PATH)));
			yield return configWoo;

			config = configWoo.ReturnValue;
			fieldNameToConfigMap.Clear();
		}

		private string GetVariantForConfig(string configName)
		{
			// Example: with abTests {"chapters": "b"}, chapters resolves to "b" and every other
			// name to "standard". An assigned "default" also maps to "standard", matching the key
			// PatchConfigJson renamed.
			if (abTests == null || !abTests.ContainsKey(configName))
			{
				return DEFAULT_FIELD;
			}

			return abTests[configName] != "default" ? abTests[configName] : DEFAULT_FIELD;
		}

		private T GetConfigValue<T>(string configName)
		{
			if (!fieldNameToConfigMap.ContainsKey(configName))
			{
				// Throws if Config has no field of this name; the cast below throws if T doesn't
				// match, and the indexer throws if the variant key is absent.
				object field = config.GetType().GetField(configName).GetValue(config);
				fieldNameToConfigMap[configName] = field;
			}
			
			Dictionary<string, T> configs = (Dictionary<string, T>)fieldNameToConfigMap[configName];
			return configs[GetVariantForConfig(configName)];
		}
			
		private Config CreateConfigData(string dataString)
		{
			dataString = PatchConfigJson(dataString);
			config = PPAdapters.Json.ToObject<Config>(dataString);

			// Each island's item array is wrapped in an IsoItemConfigDict under the same key.
			if (config.definitions_iso_items != null)
			{
				Dictionary<string, IsoItemConfigDict> islandConfigDict = new Dictionary<string, IsoItemConfigDict>();
				foreach (KeyValuePair<string, IsoItemConfig[]> islandConfig in config.definitions_iso_items)
				{
					islandConfigDict[islandConfig.Key] = new IsoItemConfigDict(islandConfig.Value);
				}

				config.isoItemConfigDict = islandConfigDict;
			}
				
			return config;
		}

		public string GetJson<T>(string configName)
		{
			// Serializes only the variant currently selected for this config.
			return PPAdapters.Json.ToJson(GetConfigValue<T>(Path.GetFileNameWithoutExtension(configName)));
		}


	}
}
