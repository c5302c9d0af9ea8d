/*
 * Wraps a Func in a ThreadedAction, then starts a Wooroutine on the MonoBehaviour that waits for
 * it and passes onComplete along.
 */
using UnityEngine;
using System;

namespace Alsanor.Coroutines
{
    public static class ThreadedActionExtensions 
    {
        public static Wooroutine<T> StartWooroutineThread<T>(this MonoBehaviour monoBehaviour, Func<T> action, Action<Wooroutine<T>> onComplete = default(Action<Wooroutine<T>>)) 
        {
            var ta = new ThreadedAction<T>(action);

            return monoBehaviour.StartWooroutine(ta.WaitForComplete(), onComplete);
        }
    }
}
