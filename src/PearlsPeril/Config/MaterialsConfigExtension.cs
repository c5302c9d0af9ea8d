namespace PearlsPeril.Config
{
	public class MaterialConfigExtension 
	{
		//represents the number of material for collection blueprint on festival day & week er
		public int max;	
		//represents the number of material badges for collection blueprint on festival day & week er
		public int badges;
		/// <summary>
		/// soft_cap and conditions are interpreted by the code that reads them. This class only
		/// carries the data.
		/// </summary>
		public bool soft_cap;
		public MaterialConfigExtensionConditions conditions;

	}

	public class MaterialConfigExtensionConditions 
	{
		public int badges;
		public int iso_item_unlocked;
	}
}
