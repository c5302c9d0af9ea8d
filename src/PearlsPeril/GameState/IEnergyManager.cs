/*
 * Declares read-only access to the player's current energy as an int.
 */
namespace PearlsPeril.GameState
{
    using Alsanor.Coroutines;

    public interface IEnergyManager
    {
        int CurrentEnergy { get; }
    }
}
