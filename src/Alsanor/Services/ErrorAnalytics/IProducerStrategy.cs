/*
 * Declares a producer contract whose Produce, Consume and Map return enumerators, plus
 * AvailableCount and Close.
 */
using System.Collections;

namespace Alsanor.Services.ErrorAnalytics {
  public interface IProducerStrategy {
      IEnumerator Produce(string input);
      IEnumerator Consume(IConsumer consumer);
      IEnumerator Map(IConsumer consumer);
      int AvailableCount();
      void Close();
  }
}
