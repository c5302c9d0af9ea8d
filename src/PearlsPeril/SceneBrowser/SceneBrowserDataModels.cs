/*
 * Plain data holders that SceneBrowserView fills from scene service state and hands to scene and
 * chapter items. They hold no logic of their own.
 */
using UnityEngine;

namespace PearlsPeril.SceneBrowser
{
    public class SceneItemDisplayData
    {
        public string id;
        public bool isAdventureScene;

        public Sprite thumbnail;
        /// <summary>
        /// Three fixed slots. GetSceneItemDisplayData fills only as many as the scene's clue count,
        /// so the remaining slots stay null.
        /// </summary>
        public Sprite[] clues = new Sprite[3];
        public float[] masteries = new float[5];

        public float progressToUnlock;
        public int valueToUnlock;

        public bool isProgressLocked;

        public bool playedPreviousScene;
        public bool isPlayable;
        public bool showUnlockAnimation;
    }

    public class ChapterItemDisplayData
    {
        public int number;
        public bool isSelectLocked;
        public bool isPreview;
        public float progression;
        public bool isLastChapterItem;
        public bool isThankYouItem;
        public bool hasEventIcon;
    }
}
