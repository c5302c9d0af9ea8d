using PearlsPeril.GameState;
using PearlsPeril.Shop;
using System.Collections.Generic;
using System.Linq;
using Alsanor.Coroutines;

namespace PearlsPeril.Config
{
	/// <summary>
	/// Container for payment product configuration entries
	/// </summary>
	public class ConfiguredProducts : List<ConfiguredProduct>
	{
		/// <summary>
		/// Gets the name of the config.
		/// </summary>
		/// <value>The name of the config.</value>
		public static string ConfigName
		{
			// This always returns "android_payment_bundles" on every platform, matching the shared
			// shop config in Config.
			get {
				string configName = string.Empty;
				configName = "android_payment_bundles";

				return configName;
			}
		}
	}
	
	
	/// <summary>
	/// Configuration of a payment product
	/// </summary>
	public class ConfiguredProduct
	{
		/// <summary>
		/// Collection of single rewards (of different types) in the product
		/// </summary>
		public class BundleEntry
		{
			/// <summary>
			/// The type of the content ("coins", "energy", "material")
			/// </summary>
			public string	type;
			
			/// <summary>
			/// The amount of the content
			/// </summary>
			public int		amount;
		}
		
		
		/// <summary>
		/// The currency of this product as ISO code, used to check the ref price dictionary and replace it with a local
		/// currency key (if applicable)
		/// </summary>
		public string currency_shop;

		/// <summary>
		/// Product becomes visible/invisible to User, True = visible, False = invisible
		/// </summary>
		public bool visible;

		/// <summary>
		/// Discount percentage for this product
		/// </summary>
		public int discount;
		
		/// <summary>
		/// Amount of shop items included in the product
		/// </summary>
		public int		size;
		
		/// <summary>
		/// Time-limit for this product offer (in seconds)
		/// </summary>
		public int		time_limit;
		
		/// <summary>
		/// The individual shop items contained in the bundle
		/// (since a product can include many different shop items)
		/// </summary>
		public ConfiguredProduct.BundleEntry[]		bundle;
		
		/// <summary>
		/// Reference prices of the bundle (ISO code vs. price)
		/// </summary>
		public Dictionary<string,string>				reference_price;
		
		/// <summary>
		/// Local currency prices of the bundle (localized currency string vs. price)
		/// </summary>
		public Dictionary<string,string>				local_currency;
		
		
		/// <summary>
		/// Detailed information about the product as in shop
		/// (filled after retrieval from payment backend)
		/// </summary>
		public Product				storeProduct;
		
		/// <summary>
		/// Configured product related sales campaign
		/// </summary>
		public SalesConfigEntry		salesConfig;
		
		
		/// <summary>
		/// The id of this product
		/// </summary>
		public string	id;
		
		
		/// <summary>
		/// Convenience getter to determine if the product is the best deal,
		/// e.g. the one with highest discount
		/// </summary>
		public bool IsBestValue
		{
			// The best-value flag depends only on the bundle size. Discount is not considered, so
			// any product with size 6 is marked.
			get
			{
				return size == 6;
			}
		}

		/// <summary>
		/// Convenience getter to retrieve the last showable part of an id
		/// </summary>
		public string IdSuffix
		{
			// This takes the text after the last dot, so "a.b.pack_3" gives "pack_3". An id with
			// no dot comes back whole, and a null id throws.
			get
			{
				return id.Split('.').LastOrDefault();
			}
		}

		/// <summary>
		/// Convenience getter to calculate the total amount of shop items contained in the bundle
		/// </summary>
		public int Amount
		{
			// This adds up the amounts of every bundle entry, so entries of 100 and 5 give 105. A
			// null bundle throws.
			get
			{
				return bundle.Sum(delegate(BundleEntry e) {
					return e.amount;
				});
			}
		}
	}
}
