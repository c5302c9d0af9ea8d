/*
 * Lists the achievement kinds; the first member is set to 1, so the rest run from 2 to 8 and no
 * member has the value 0.
 */
namespace PearlsPeril.Config
{
    public enum AchievementType
    {
        HaveDecorations = 1,
        HaveBuildings,
        UpgradeBuildings,
        HaveBadges,
        UnlockScenes,
        PlayChapters,
        FindClues,
        Highscore
    }
}
