using System.Collections.Generic;

namespace PearlsPeril.XPromo
{
	/// <summary>
	/// The cross promotions by XPromoId name, e.g. "JunesJourney".
	/// </summary>
	public class XPromoConfig
	{
		public Dictionary<string, XPromoData> promos;
	}
}
