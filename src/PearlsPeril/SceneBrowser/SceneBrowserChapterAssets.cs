/*
 * Holds the thumbnail and clue sprites of one chapter's scenes and looks them up by scene number
 * or scene id.
 */
namespace PearlsPeril.SceneBrowser {
    using Logging;
    using Shared;
    using UnityEngine;

    public class SceneBrowserChapterAssets {
        private readonly SceneAssets[] scenes;

        public SceneBrowserChapterAssets(SceneAssets[] scenes) {
            this.scenes = scenes;
        }

        public SceneAssets GetSceneAsset(string sceneId) {
            return GetSceneAsset(SceneService.GetSceneNumber(sceneId));
        }

        public SceneAssets GetSceneAsset(int sceneNumber) {
            // Scene numbers start at 1: scene 1 is element 0, and scene 6 is element 5 of the six
            // the loader builds.
            return scenes[sceneNumber - 1];
        }

        public class SceneAssets {
            public readonly Sprite thumbnail;
            public readonly Sprite[] clues;

            public SceneAssets(Sprite thumbnail, Sprite[] clues) {
                this.thumbnail = thumbnail;
                this.clues = clues;
            }
        }
    }
}
