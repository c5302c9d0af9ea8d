/*
 * Holds the serialised progress of the rating prompt and the configured chapters at which it
 * should appear. Chapters is read from config on every access and excluded from JSON, along with
 * the other properties.
 */
using System;
using MinMVC;
using Newtonsoft.Json;
using PearlsPeril.Config;
using PearlsPeril.GameState;
using PearlsPeril.Shared;

public class RatingFilterConfig
{
    public int[] chapters;
}

[Serializable]
public class RatingFilterInfo
{
    public int index; //the current postion in the chapter array
    public bool stopAsking; // set to true if the rating filter should not be shown
    public bool forceTriggerForOldUser;

    [JsonIgnore]
    SceneService SceneService {
        get {
            return Context.Root.Get<SceneService>();
        }
    }

    [JsonIgnore]
    public int[] Chapters { 
        get {
            RatingFilterConfig config = Context.Root.Get<ConfigService>().Get<RatingFilterConfig>();  

            return config.chapters;
        }
    }

    [JsonIgnore]
    public int LastChapter {
        get {
            return Chapters[Chapters.Length - 1];
        }
    }

    public void IncreaseTriggerPoint()
    {
        // Points at the first configured chapter above the last unlocked one. With chapters {3, 6,
        // 10} and chapter 6 unlocked, index becomes 2. If no chapter is higher, index is -1 and
        // NextChapterForReminder returns Int32.MaxValue.
        index = Array.FindIndex(Chapters, c => c > SceneService.LastUnlockedChapterNumber);
    }

    [JsonIgnore]
    public int NextChapterForReminder{
        get {
            return index >= Chapters.Length || index <= -1 ? Int32.MaxValue : Chapters[index];
        }
    }
}
