using System;

namespace MinMVC
{
	/// <summary>
	/// The MinMVC names of the injection attributes; the context reads them as their Alsanor.MinMVC
	/// bases.
	/// </summary>
	[AttributeUsage(AttributeTargets.Field | AttributeTargets.Property)]
	public class InjectAttribute : Alsanor.MinMVC.InjectAttribute {}

	[AttributeUsage(AttributeTargets.Method)]
	public class PostInjectionAttribute : Alsanor.MinMVC.PostInjectionAttribute {}

	[AttributeUsage(AttributeTargets.Method)]
	public class CleanupAttribute : Alsanor.MinMVC.Cleanup {}
}
