/*
 * Finds scene objects by slash-separated name paths and builds such paths from transforms, walking
 * the hierarchy one name per level.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;

public static class SceneExtensions
{
    public static GameObject GetGameObjectAtPath(this Scene scene, string path) {
        return scene.GetGameObjectAtPath(path.Split('/'), 0, scene.GetRootGameObjects().Select(go => go.transform).ToArray());
    }

    private static GameObject GetGameObjectAtPath(this Scene scene, string[] pathSplits, int index, Transform[] currentLevelTransforms) {
        // The first object at this level whose name matches exactly is taken, so later siblings
        // with the same name are never reached; a miss at any level returns null.
        var reference = currentLevelTransforms.FirstOrDefault(t => pathSplits[index] == t.name);
        if (reference != null) {
            if (pathSplits.Length == index + 1) {
                return reference.gameObject;
            }
            return scene.GetGameObjectAtPath(pathSplits, index + 1, reference.GetChildren());
        }
        return null;
    }

    public static string GetScenePath(this Transform transform) {
        // Joins names from the root down, giving a path such as Canvas/Panel/Button.
        return transform.parent == null ? transform.name : transform.parent.GetScenePath() + "/" + transform.name;
    }

    private static Transform[] GetChildren(this Transform transform) {
        return Enumerable.Range(0, transform.childCount).Select(transform.GetChild).ToArray();
    }
}
