/*
 * Marker attribute that can be applied only to classes and carries no data.
 */
using System;

namespace Alsanor.MinMVC
{
	[AttributeUsage(AttributeTargets.Class)]
	public class InitAsync : Attribute {}
}
