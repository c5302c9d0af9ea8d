/*
 * Caching flags; ReadWrite is Read | Write, which is 1 | 2 = 3.
 */
namespace PearlsPeril.Shared
{
    using System;

    [Flags]
    public enum CachingMode
    {
        None = 0,
        Read = 1,
        Write = 2,
        ReadWrite = Read | Write
    }
}
