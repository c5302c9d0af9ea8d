/*
 * Declares a request that is generic over T and exposes a single path string.
 */
namespace PearlsPeril.Magic8Ball
{
    public interface IMagic8BallRequest<T>
    {
        string Path { get; }
    }
}
