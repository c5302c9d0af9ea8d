/*
 * Declares an item that carries an integer weight.
 */
namespace PearlsPeril.Shared
{
    public interface IRandomItem
    {
        int Weight { get; }
    }
}
