/*
 * Declares badge calculations for a scene config and a mastery value: progress per badge, summed
 * progress and the count of filled badges.
 */
using PearlsPeril.Config;

namespace PearlsPeril.Shared
{
    public interface ISceneMastery
    {
        float[] GetBadgesProgress(SceneConfigEntry sceneConfigEntry, int masteryValue);
        float GetSumBadgesProgress(SceneConfigEntry sceneConfigEntry, int masteryValue);
        int GetFilledBadges(SceneConfigEntry sceneConfigEntry, int masteryValue);
	}
}
