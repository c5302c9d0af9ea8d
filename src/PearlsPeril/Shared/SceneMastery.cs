/*
 * Turns a scene's mastery value into per-badge progress using the config's mastery thresholds.
 * Each badge covers the span from the previous threshold up to its own. Missing or empty
 * thresholds give an empty progress array, a zero sum and no filled badges.
 */
using UnityEngine;
using PearlsPeril.Island;
using PearlsPeril.Config;

namespace PearlsPeril.Shared
{
    public class SceneMastery : ISceneMastery
    {
        public SceneMastery()
        {
        }
        
        public float[] GetBadgesProgress(SceneConfigEntry sceneConfigEntry, int masteryValue)
        {
            if (!HasValidBuckets(sceneConfigEntry))
            {
                return new float[0];
            }

            int[] buckets = sceneConfigEntry.mastery;
            int bucketsCount = buckets.Length;
            float[] badgesProgress = new float[bucketsCount];

            int lastBucketValue = 0;
            // Example: thresholds 10, 30, 60 and mastery 25 give 1 (25/10 clamped), then 0.75 (15
            // of 20). The loop then stops because 25 is not above 30, leaving the third badge at
            // 0.
            for (int i = 0; i < bucketsCount; i++)
            {
                if (masteryValue > lastBucketValue)
                {
                    float adjustedMasteryValue = masteryValue - lastBucketValue;
                    // Two equal consecutive thresholds make this zero, and the resulting positive
                    // infinity clamps to 1.
                    float adjustedBucketValue = buckets[i] - lastBucketValue;
                    float calculatedProgress = Mathf.Clamp((adjustedMasteryValue / adjustedBucketValue), 0f, 1f);
                    badgesProgress[i] = calculatedProgress;
                    lastBucketValue = buckets[i];
                }
                else
                {
                    break;
                }
            }

            return badgesProgress;
        }

        public float GetSumBadgesProgress(SceneConfigEntry sceneConfigEntry, int masteryValue)
        {
            float sum = 0f;
            float[] badgesProgress = GetBadgesProgress(sceneConfigEntry, masteryValue);

            foreach (var element in badgesProgress)
            {
                sum += element;
            }

            // The fractions simply add up, so the example above sums to 1.75.
            return sum;
        }

        public int GetFilledBadges(SceneConfigEntry sceneConfigEntry, int masteryValue)
        {
            int result = 0;

            if (HasValidBuckets(sceneConfigEntry))
            {
                int[] buckets = sceneConfigEntry.mastery;

                for (int i = 0; i < buckets.Length; i++)
                {
                    // Counts thresholds already reached; the example above fills one badge.
                    if (masteryValue >= buckets[i])
                        result++;
                }
            }

            return result;
        }

        private static bool HasValidBuckets(SceneConfigEntry sceneConfigEntry)
        {
            return sceneConfigEntry != null && sceneConfigEntry.mastery != null &&  sceneConfigEntry.mastery.Length > 0;
        }
    }
}
