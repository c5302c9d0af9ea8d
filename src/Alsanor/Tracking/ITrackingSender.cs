/*
 * Declares a tracking sender marked obsolete: Queue takes a URL and ConsumeAll takes no argument,
 * and both return enumerators.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Alsanor.Tracking.Parameters;

namespace Alsanor.Tracking {
  /// <summary>
  /// {Obsolete}
  /// Use Alsanor.UtilityServices.Tracking.Services.TrackingService instead. 
  /// </summary>
  public interface ITrackingSender {
    IEnumerator Queue (string url);
    IEnumerator ConsumeAll ();
  }
}
