using System;

namespace Alsanor.LitJSON
{
	/// <summary>
	/// Leaves a field or property out when JsonMapper writes or reads an object.
	/// </summary>
	[AttributeUsage(AttributeTargets.Field | AttributeTargets.Property)]
	public class JsonIgnoreAttribute : Attribute
	{
	}
}
