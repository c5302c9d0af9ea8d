using System;

namespace Alsanor.MinMVC
{
	/// <summary>
	/// Public marker for fields and properties used in the construction of services of the MVC engine.
	/// Use in combination with Inject to allow the engine to fill the given field or property.
	/// </summary>
	[AttributeUsage(AttributeTargets.Field | AttributeTargets.Property)]
	public class Access : Attribute {}
}
