/*
 * Indexes item configs by their id; if two configs share an id, the later one in the array
 * replaces the earlier.
 */
using System.Collections.Generic;

namespace PearlsPeril.Island
{
	public class IsoItemConfigDict : Dictionary<string, IsoItemConfig>
	{
		public IsoItemConfigDict (IsoItemConfig[] configs)
		{
			foreach (var config in configs)
			{
				this[config.id] = config;
			}
		}
	}
}
