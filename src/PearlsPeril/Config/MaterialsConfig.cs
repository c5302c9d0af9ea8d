/*
 * Lists material entries and offers lookups by id, by name and by rarity.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace PearlsPeril.Config
{
	public class MaterialsConfig :List<MaterialsConfigEntry>{

		public MaterialsConfig () {}
		/// <summary>
		/// Find returns null when no entry has the id; FindByName behaves the same for names.
		/// </summary>
		public MaterialsConfigEntry GetConfig(int id)
		{
			return Find (delegate(MaterialsConfigEntry entry) 
				{ return entry.id == id;  });
		}

		public MaterialsConfigEntry FindByName(string name)
		{
			return  Find (delegate(MaterialsConfigEntry entry) 
				{ return entry.name == name;  });
		}

		public List<MaterialsConfigEntry> GetMaterialByRarity(string rarity)
		{
			// Returns a new list, which is empty when nothing matches; an entry with a null rarity
			// throws.
			return this.Where(m => m.rarity.Equals(rarity)).ToList();
		}
	}
}
