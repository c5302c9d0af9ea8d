/*
 * Declares bootstrapping as a single coroutine.
 */
using System.Collections;

namespace PearlsPeril.Shared
{
    public interface IBootstrapper
    {
        IEnumerator Bootstrap();
    }
}
