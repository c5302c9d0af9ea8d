/*
 * Marker attribute for fields and properties; it carries no data of its own.
 */
using System;

namespace Alsanor.MinMVC
{
	[AttributeUsage(AttributeTargets.Field | AttributeTargets.Property)]
	public class InjectAttribute : Attribute {}
}
