/*
 * Lists six currency kinds, with unlimited energy kept separate from energy.
 */
namespace PearlsPeril.GameState {
    public enum CurrencyType {
        COINS,
        CASH,
        BADGES,
        PRESTIGE,
        ENERGY,
        UNLIMITED_ENERGY
    }
}
