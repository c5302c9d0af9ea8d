/*
 * Defines the energy offers of five kinds: regular, two-for-one, free, unlimited and video-ad.
 * Each offer states its cost and reward as a Valuta, a pair of currency name and amount.
 * Valuta.AsResource converts such a pair into a currency Resource by resolving the name to an id
 * through CurrencyId.
 */
using PearlsPeril.GameState;
using Newtonsoft.Json;

namespace PearlsPeril.Config
{
	/// <summary>
	/// Configuration of energy products that can be bought with different currencies
	/// </summary>
	public class EnergyProductConfig
	{
		//exported configuration
		public RegularEnergyConfigEntry[]		regular;
		public TwoForOneEnergyConfigEntry[]		two_for_one;

		public FreeEnergyConfigEntry[]			free;
		public UnlimitedEnergyConfigEntry[]		unlimited;
		public VideoAdEnergyConfigEntry[]		video;
	}

	public class RegularEnergyConfigEntry
	{
		public int id;
		public Valuta cost;
		public Valuta reward;
		public int discount;

		/// <summary>
		/// The two JsonIgnore fields are never read from the data and keep their defaults (false,
		/// 0) until runtime code sets them.
		/// </summary>
		[JsonIgnore]
		public bool isPurposePack;
		[JsonIgnore]
		public int iconIndex;
	}


	public class FreeEnergyConfigEntry
	{
		public int id;
		public Valuta reward;
	}

	public class TwoForOneEnergyConfigEntry
	{
		public int id;
		public Valuta cost;
		public Valuta reward;
	}


	public class UnlimitedEnergyConfigEntry
	{
		public int id;
		public Valuta cost;
		public int duration;
	}

	public class VideoAdEnergyConfigEntry
	{
		public int id;
		public Valuta reward;
	}

	public class Valuta
	{
		public string currency;
		public int amount;

		//helper properties
		public Resource AsResource
		{
			get
			{
				// A currency name that CurrencyId rejects, such as the empty name of Valuta.none,
				// yields Resource.None instead of throwing.
				if(!CurrencyId.ValidCurrencyId(currency))
					return Resource.None();

				int id = CurrencyId.NameToId(currency);
				return new Resource(ResourceType.Currency, id, amount);
			}
		}

		//Static Object
		public static Valuta none = new Valuta() {currency = string.Empty};
	}
}
