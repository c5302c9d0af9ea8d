/*
 * Declares a sender whose Post takes an endpoint, body bytes and headers and yields HttpStatusCode
 * values.
 */
using System.Collections.Generic;
using System.Net;

namespace Alsanor.Services.ErrorAnalytics {
  public interface ISender {
      IEnumerator<HttpStatusCode> Post(string endpoint, byte[] body,
        Dictionary<string, string> headers);
  }
}
