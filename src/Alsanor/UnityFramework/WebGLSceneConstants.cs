/*
 * Holds path and naming constants for WebGL scene asset bundles, plus a fixed list of scene names.
 */
using System;

namespace Alsanor.UnityFramework
{
	public static class WebGLSceneConstants
	{
		public const string WEBGL_BUNDLES = "webgl_bundles";
		public const string WEBGL_INCLUDED_DEPENDENCIES = "webgl_bundles/included";
		public const string WEBGL_SORTED_SCENES = "webgl_bundles/sorted_scenes";
		public const string ASSETBUNDLE_EXTENSION = ".assetbundle";
		public const string SCENE_PREFIX = "scene_";

		/// <summary>
		/// Lowercases the name between prefix and extension: "Login" gives
		/// "scene_login.assetbundle".
		/// </summary>
		public static string WebGlSceneAssetBundleName (string sceneName)
		{
			return SCENE_PREFIX + sceneName.ToLower () + ASSETBUNDLE_EXTENSION;
		}

		public static readonly string[] WEBGL_INCLUDED_SCENES =  {
			"Login",
			"Bootstrap"
		};
	}
}
