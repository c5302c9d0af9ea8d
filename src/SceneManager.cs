/// <summary>
/// Names the WebGL asset bundle folders and builds bundle file names by putting a type prefix
/// before the lowercased name and .assetbundle after it, so "Map" becomes scene_map.assetbundle;
/// Splash and Bootstrap are listed in WEBGL_INCLUDED_SCENES.
/// </summary>
public class SceneManager : Alsanor.UnityFramework.SceneManager
{
    public const string WEBGL_BUNDLES = "webgl_bundles";
    public const string WEBGL_INCLUDED_DEPENDENCIES = WEBGL_BUNDLES + "/included";
    public const string WEBGL_SORTED_SCENES = WEBGL_BUNDLES + "/sorted_scenes";

    public const string ASSETBUNDLE_EXTENSION = ".assetbundle";

    private const string SCENE_PREFIX = "scene_";
    private const string SPRITES_PREFIX = "sprites_";
    private const string FONTS_PREFIX = "fonts_";

    public static readonly string[] WEBGL_INCLUDED_SCENES = new[]
    {
        "Splash", "Bootstrap"
    };

    public static string WebGlSceneAssetBundleName(string sceneName) {
        return SCENE_PREFIX + sceneName.ToLower() + ASSETBUNDLE_EXTENSION;
    }

    public static string WebGlSpritesAssetBundleName(string spritePackingTag) {
        return SPRITES_PREFIX + spritePackingTag.ToLower() + ASSETBUNDLE_EXTENSION;
    }

    public static string WebGlFontsBundleName(string name) {
        return FONTS_PREFIX + name.ToLower() + ASSETBUNDLE_EXTENSION;
    }
}
