/*
 * Lists the task kinds with explicit values 1 to 14, so each value stays fixed even if members are
 * reordered.
 */
namespace PearlsPeril.Config
{
    public enum TaskType
    {
        PlayedScenesCount = 1,
        HaveDecorations = 2,
        HavePrestige = 3,
        HaveCluesInScene = 4,
        HaveBadges = 5,
        HaveHighscoreInScene = 6,
        HaveUnlockedChapter = 7,
        HaveSpecificDecoration = 8,
        HaveBadgesInSpecificChapter = 9,
        HaveIsoItemsWorthXCoins = 10,
        /// <summary>
        /// Spare11 keeps the value 11 occupied between 10 and 12.
        /// </summary>
        Spare11 = 11,
        HaveSentRequestsToFriends = 12,
        HaveSpecificBuildingAtMaxUpgrade = 13,
        HaveACompletedPuzzle = 14
    }
}
