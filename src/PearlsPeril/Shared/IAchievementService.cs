/*
 * Declares achievement tracking: signals for completion and claiming, totals and counts, and
 * lookups within a group given by an integer id. Init is a method separate from construction.
 * GetPreviousAchievement finds the entry before a given achievement id inside one group.
 */
using System.Collections.Generic;
using Alsanor.Signals;

namespace PearlsPeril.Shared
{
    public interface IAchievementService
    {
        PPSignal<PPAchievement> Completed { get; }
        PPSignal<PPAchievement> Claimed { get; }
        void Init();
        List<PPAchievement> GetAchievementsFromGroup(int groupId);
        int GetCompletedAchievementsCount();
        int GetClaimedAchievementsCount();
        int GetAchievementsCount();
        PPAchievement GetFirstCompletedAchievementFromGroup(int groupId);
        PPAchievement GetFirstUnclaimedAchievementFromGroup(int groupId);
        PPAchievement GetPreviousAchievement(int groupId, string achievementId);
        void ClaimAchievement(PPAchievement achievement);
    }
}
