/*
 * Declares a queue of relative asset paths, each with an optional extractor coroutine, and a
 * method that starts processing the queue.
 */
using System;
using System.Collections;

namespace PearlsPeril.Shared
{
    using Alsanor.Downloads;

    public interface IAssetsPreloader
    {
        void QueueLoad(string relativePath, Func<LoadRequest, IEnumerator> extractor = null);

        void StartQueueProcessor();
    }
}
