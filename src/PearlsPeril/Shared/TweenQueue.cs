/*
 * Runs tweens, callbacks and pauses strictly one after another, in the order they were added. Each
 * element is given ExecuteComplete as its completion action, which clears the current element and
 * starts the next one. Each Add method enqueues, then starts the next element only if nothing is
 * running. Example: AddTween(t), AddInterval(0.5f) and AddCallback(c) play t, wait 500 ms after t
 * completes, then run c on the main thread.
 */
using System;
using Alsanor.Core.ThreadSafe;
using DG.Tweening;

namespace PearlsPeril.Shared
{
    public class TweenQueue
    {
        private interface IQueueElement
        {
            void Execute();
            void OnComplete(Action callback);
        }

        private class TweenQueueElement : IQueueElement
        {
            private readonly Tween _tween;

            public TweenQueueElement(Tween tween)
            {
                _tween = tween;
                // Pausing here keeps the tween from starting by itself, so it waits for its turn
                // in Execute.
                _tween.Pause();
            }

            public void OnComplete(Action callback)
            {
                // DOTween replaces any OnComplete set earlier on this tween, so a caller's own
                // completion handler is kept and run first.
                TweenCallback previous = _tween.onComplete;
                _tween.OnComplete(() =>
                {
                    if (previous != null) previous.Invoke();
                    callback.Invoke();
                });
            }

            public void Execute()
            {
                _tween.Play();
            }
        }

        private class CallbackQueueElement : IQueueElement
        {
            private readonly Action _callback;
            private Action _completeCallback;

            public CallbackQueueElement(Action callback)
            {
                _callback = callback;
            }

            public void OnComplete(Action callback)
            {
                _completeCallback = callback;
            }

            /// <summary>
            /// Completion follows synchronously, so a callback added while the queue is idle runs
            /// inside AddCallback. A run of queued callbacks then executes as nested calls before
            /// control returns.
            /// </summary>
            public void Execute()
            {
                _callback.Invoke();
                _completeCallback.Invoke();
            }
        }
        
        private class IntervalQueueElement : IQueueElement
        {
            private readonly float _interval;
            private Action _completeCallback;

            public IntervalQueueElement(float interval)
            {
                _interval = interval;
            }

            private System.Timers.Timer executionTimer;

            public void Execute()
            {
                // The Timer takes milliseconds, so 0.5 becomes 500. It rejects a zero or negative
                // interval, and AutoReset false makes it fire only once.
                executionTimer = new System.Timers.Timer(_interval * 1000);
                // System.Timers fires on a thread-pool thread, so the completion is handed to the
                // main-thread queue and runs in its next Update, on Unity's main thread.
                executionTimer.Elapsed += OnTimedEvent;
                executionTimer.AutoReset = false;
                executionTimer.Enabled = true;
            }

            private void OnTimedEvent(System.Object source, System.Timers.ElapsedEventArgs e)
            {
                executionTimer = null;
                Scheduler.ExecuteOnMainThread(_completeCallback);
            }

            public void OnComplete(Action callback)
            {
                _completeCallback = callback;
            }
        }

        private System.Collections.Generic.Queue<IQueueElement> executionQueue;
        IQueueElement ExecutionElement = null;

        public TweenQueue()
        {
            executionQueue = new System.Collections.Generic.Queue<IQueueElement>();
        }

        public void AddTween(Tween tween)
        {
            executionQueue.Enqueue(new TweenQueueElement(tween));
            ExecuteNext();
        }

        public void AddCallback(Action callback)
        {
            executionQueue.Enqueue(new CallbackQueueElement(callback));
            ExecuteNext();
        }
        
        public void AddInterval(float interval)
        {
            executionQueue.Enqueue(new IntervalQueueElement(interval));
            ExecuteNext();
        }

        private void ExecuteNext()
        {
            if (!IsExecuting() && executionQueue.Count > 0)
            {
                // OnComplete is attached before Execute, so an element that finishes
                // synchronously, such as a callback, already has its completion action.
                ExecutionElement = executionQueue.Dequeue();
                ExecutionElement.OnComplete(ExecuteComplete);
                ExecutionElement.Execute();
            }
        }

        private void ExecuteComplete()
        {
            ExecutionElement = null;
            ExecuteNext();
        }

        /// <summary>
        /// True from the moment an element is dequeued until its completion runs.
        /// </summary>
        public bool IsExecuting()
        {
            return ExecutionElement != null;
        }
    }
}
