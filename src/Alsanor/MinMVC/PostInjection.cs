/*
 * Marker attribute that can be applied only to methods and carries no data.
 */
using System;

namespace Alsanor.MinMVC
{
	[AttributeUsage(AttributeTargets.Method)]
	public class PostInjectionAttribute : Attribute { }
}
