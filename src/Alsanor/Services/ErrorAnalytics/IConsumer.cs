/*
 * Declares one consumer step: Consume takes a string and returns an enumerator of bool values.
 */
using System.Collections;
using System.Collections.Generic;

namespace Alsanor.Services.ErrorAnalytics {
  public interface IConsumer {
    IEnumerator<bool> Consume(string product);
  }
}
