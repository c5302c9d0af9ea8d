namespace PearlsPeril.Localization
{
	/// <summary>
	/// Fills the placeholder "{key}" of a localized text with the value.
	/// </summary>
	public class LocaParam
	{
		public readonly string key;
		public readonly object value;

		public LocaParam(string key, object value)
		{
			this.key = key;
			this.value = value;
		}

		public string Apply(string text)
		{
			return text.Replace("{" + key + "}", value == null ? string.Empty : value.ToString());
		}
	}
}
