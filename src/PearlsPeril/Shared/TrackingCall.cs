/*
 * Pairs a tracking path with its parameter dictionary while it waits in a queue.
 */
using System.Collections.Generic;

namespace PearlsPeril.Shared
{
    internal class TrackingCall
    {
	    public string path;
	    public Dictionary<string, object> data;
    }
}
