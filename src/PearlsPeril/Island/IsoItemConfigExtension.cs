namespace PearlsPeril.Island
{
    /// <summary>
    /// Extension class that calculates values based on the settings
    /// of a <see cref="IsoItemConfig"/> object.
    /// </summary>
    public static class IsoItemConfigExtension
    {
        /// <summary>
        /// Returns max level of a given Iso item config.
        /// </summary>
        /// <param name="isoItemConfig">Iso item config.</param>
        /// <returns>Max level of an Iso item.</returns>
        public static int GetMaxLevel(this IsoItemConfig isoItemConfig)
        {
            // Null config or missing level list gives 0; otherwise the last valid index, so three
            // levels give 2.
            return isoItemConfig == null || isoItemConfig.level == null
                ? 0
                : isoItemConfig.level.Count - 1;
        }
    }
}
