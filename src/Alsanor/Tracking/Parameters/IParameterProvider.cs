/*
 * Declares a provider that writes parameters into a dictionary the caller supplies, and an
 * Environment enum in which NotSet is -1.
 */
using System.Collections.Generic;

namespace Alsanor.Tracking.Parameters {
  public interface IParameterProvider {
    void AddParametersTo(Dictionary<string, object> data);
  }

  public enum Environment {
	NotSet = -1,
    Release = 0,    
    CI = 1,
    Staging = 2,
    Prototype = 3,
	AdHoc = 4,
  }
}
