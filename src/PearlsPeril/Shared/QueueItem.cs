/*
 * Pairs a path string with a dictionary of object values.
 */
using System.Collections.Generic;

namespace PearlsPeril.Shared
{
	public class QueueItem 
	{
		public string path;
		public Dictionary<string, object> data;
	}
}
