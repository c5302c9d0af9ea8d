/*
 * Lazily loads build metadata from the Config/BuildInfo text resource as JSON on first access to
 * Instance and caches it in a static field; Refresh reloads it.
 */
using System;
using PearlsPeril.Shared;
using UnityEngine;
using Newtonsoft.Json;

public class BuildInfo {
	private const string FILE_NAME = "Config/BuildInfo";

	public string bundleIdentifer;

	public int androidVersion;
	public string googleAnalyticsId;
	public string resolutionOfBundledContent;
	public DateTime buildDate;

	private static BuildInfo buildInfoInstance;

	[JsonIgnore]
	public static BuildInfo Instance {
		get {
			if (buildInfoInstance == null) {
				buildInfoInstance = Load();
			}
			return buildInfoInstance;
		}
	}

	public static void Save(BuildInfo buildInfo) {
	}

	public static void Refresh() {
		buildInfoInstance = Load();
	}

	private static BuildInfo Load() {
		BuildInfo info = null;
		var jsonAsset = PPAdapters.Resources.Load<TextAsset>(FILE_NAME);

		// Without the resource, a default instance is returned whose only set field is
		// resolutionOfBundledContent, as "hd".
		if (!jsonAsset) {
			info = new BuildInfo();
			info.resolutionOfBundledContent = "hd";
			return info;
		}

		info = PPAdapters.Json.ToObject<BuildInfo>(jsonAsset.text);
		return info;
	}
}
