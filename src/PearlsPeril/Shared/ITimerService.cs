/*
 * Declares a registry of timers keyed by T and hosted on a GameObject. Timers are registered with
 * optional tick and finish callbacks, and later subscribed, unsubscribed, queried, finished or
 * removed by key; Reset and ScheduleFinalTimer act on the whole registry.
 */
using System;
using UnityEngine;

namespace PearlsPeril.Shared
{

    public interface ITimerService<T>
    {
        void Init(GameObject host);
        
        void Register(T key, TimeSpan duration);
        void Register(T key, TimeSpan duration, Action<TimeSpan> tickCallback, Action finishCallback);
        
        void ScheduleFinalTimer();
        
        void Finish(T key);
        TimeSpan GetTimeRemaining(T key);
        
        void Subscribe(T key, Action<TimeSpan> tickCallback, Action finishCallback);
        void Unsubscribe(T key, Action<TimeSpan> tickCallback, Action finishCallback);

        bool HasTimer(T key);
        void Remove(T key);

        void Reset();
    }
}
