/*
 * Holds the deserialized scene list and a default entry; a scene counts as an adventure scene
 * whenever its type is set.
 */
using System.Collections.Generic;

namespace PearlsPeril.Config {
    public class ScenesConfig
    {
        public SceneConfigEntry default_values;
        public List<SceneConfigEntry> scenes;
    }

    public class SceneConfigEntry {
        public string id;
        public string type;
        public int unlock;
        public int[] clues;
        public int[] mastery;
        public string background_music;
        public string style;

        public bool IsAdventureScene {
            get {
                // Any non-null type, even an empty one, marks an adventure scene.
                return type != null;
            }
        }
    }
}
