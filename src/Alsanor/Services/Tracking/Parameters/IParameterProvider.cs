/*
 * Providers add their key-value parameters to a shared dictionary; Environment uses -1 for NotSet.
 */
using System.Collections.Generic;

namespace Alsanor.Services.Tracking.Parameters
{
	public interface IParameterProvider
	{
		void AddParametersTo(Dictionary<string, object> data);
	}

	public enum Environment
	{
		NotSet = -1,
		Release = 0,
		CI = 1,
		Staging = 2
	}
}
