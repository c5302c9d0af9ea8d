/*
 * Adds a MonoBehaviour extension that wraps an enumerator, the driver and an optional completion
 * callback in a Wooroutine<T> and returns what its Start call returns.
 */
using UnityEngine;
using System.Collections;

namespace Alsanor.Coroutines
{
    public static class WooroutineRunnerExtensions
    {
        public static Wooroutine<T> StartWooroutine<T>(
            this MonoBehaviour driver,
            IEnumerator routineWithReturnValue,
            System.Action<Wooroutine<T>> onComplete = null)
        {
            return new Wooroutine<T>(routineWithReturnValue, driver, onComplete).Start();
        }
    }
}
