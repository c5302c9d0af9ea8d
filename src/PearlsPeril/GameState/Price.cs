/*
 * Holds a set of resources as one price; ToString joins each resource's text with no separator,
 * and a default Price holds a null array.
 */
namespace PearlsPeril.GameState
{
	public struct Price
	{
		Resource[] _resources;

		public Price(params Resource[] resources)
		{
			_resources = resources;
		}

		public Resource[] Resources
		{
			get { return _resources; }
		}

		public override string ToString()
		{
			string result = string.Empty;

			foreach (Resource resource in Resources)
			{
				result += resource.ToString();
			}

			return result;
		}
	}
}
