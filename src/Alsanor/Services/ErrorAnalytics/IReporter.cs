/*
 * Declares a reporter that is also an IConsumer and adds start and error reports, which take a
 * payload, Sbs and App information and a custom user id, plus background delivery; each returns an
 * enumerator.
 */
using System.Collections;
using System.Collections.Generic;

namespace Alsanor.Services.ErrorAnalytics {

public interface IReporter : IConsumer {
  IEnumerator ReportStart(string payload, Information.Sbs sbsInfo, Information.App appInfo, string customUserId);
  IEnumerator ReportError(string payload, Information.Sbs sbsInfo, Information.App appInfo, string customUserId);
  IEnumerator DeliverReportsInBackground();
}
}
