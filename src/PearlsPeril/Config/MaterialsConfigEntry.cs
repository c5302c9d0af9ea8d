using System;

namespace PearlsPeril.Config
{
	/// <summary>
	/// One material of definitions_materials; cash is the price of one missing unit and max the
	/// inventory limit, which a met extension replaces.
	/// </summary>
	public class MaterialsConfigEntry
	{
		public int id;
		public string name;
		public string rarity;
		public int cash;
		public int max;
		public MaterialConfigExtension extension;

		public Rarity Rarity
		{
			get { return (Rarity)Enum.Parse(typeof(Rarity), rarity); }
		}
	}
}
