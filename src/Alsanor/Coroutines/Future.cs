/*
 * Provides two ways to drive a Future<T>: ThreadedFuture<T> steps it on its own thread with a
 * cycle cap, and CoroutineFuture<T> hands it to a MonoBehaviour as a Unity coroutine. Both record
 * the runner in _runner and the running handle in _coroutine, which CoroutineFuture's Cancel uses
 * to stop it, and both supply GetFrame, one from a private counter and one from Unity's frame
 * count.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using System;
using System.Threading;
using Alsanor.Utils;

namespace Alsanor.Coroutines {
    /// <summary>
    /// Future count the number of cycles an enumerator is valid,
    /// the threadedFuture will abort the estimated executation if
    /// over this bounds.
    /// </summary>
    public static class ThreadedFuture {
        public static int MaxCycles = 100;
    }

    public class ThreadedFuture<T> : Future<T> {
        private int _frame;
        private readonly Action<Exception> _threadErrorHandler;

        public ThreadedFuture(IEnumerator<T> enumerator,
                              Action<Exception> errorHandler = null,
                              ICancellationToken cancellationToken = null) :
                              base(enumerator, errorHandler, cancellationToken) {
            _threadErrorHandler = errorHandler;
        }

        /// <summary>
        /// The thread runs Run, which steps this future; _coroutine holds the Thread itself rather
        /// than a Unity Coroutine.
        /// </summary>
        public override Future<T> Start(object taskRunner) {
            _runner = taskRunner;
            var thread = new Thread(Run);
            thread.Start();
            _coroutine = thread;
            return this;
        }

        public override void Cancel() {
            if (!IsCompleted) {
                IsCancelled = true;
                Cleanup();
            }
        }

        /// <summary>
        /// Post-increment, so calls return 0, 1, 2 and so on.
        /// </summary>
        public override int GetFrame() {
            return _frame++;
        }

        private void Run() {
            var that = this;
            var count = ThreadedFuture.MaxCycles;
            // MoveNext runs before the count test, so with MaxCycles = 100 the loop sleeps 100
            // times, about one second, and exits on the 101st successful step; the check below
            // then steps once more.
            while (that.MoveNext() && count-- > 0) {
                Thread.Sleep(10);
            }

            // This ends the future and reports the timeout to the error handler on the worker thread.
            if (that.MoveNext()) {
                Cancel();
                if (_threadErrorHandler != null) {
                    _threadErrorHandler(new TimeoutException("Enumerator did not end in time"));
                }
            }
        }
    }

    public class CoroutineFuture<T> : Future<T> {
        public CoroutineFuture(IEnumerator<T> enumerator,
                               Action<Exception> errorHandler = null,
                               ICancellationToken cancellationToken = null) :
                               base(enumerator, errorHandler, cancellationToken) {
        }

        /// <summary>
        /// Builds an already finished future holding result, with no enumerator behind it.
        /// </summary>
        public CoroutineFuture(T result)
                : base(null, null, null) {
            _result = result;
            Result = _result;
            Done();
        }

        public override Future<T> Start(object taskRunner) {
            // In probing mode an enumerator that finishes synchronously completes the future at
            // once, without starting a coroutine.
            if (Future.UseProbing) {
                var probe = _enumerator as YieldSyncSupport;
                if (probe != null) {
                    if (probe.Probe()) {
                        _result = (T)_enumerator.Current;
                        Result = _result;
                        Done();
                        return this;
                    }
                }
            }

            _runner = taskRunner;
            // The runner must be a MonoBehaviour or the cast throws InvalidCastException; Unity
            // then drives this future as the coroutine's enumerator.
            _coroutine = ((MonoBehaviour)_runner).StartCoroutine(this);
            return this;
        }

        public override void Cancel() {
            if (!IsCompleted) {
                IsCancelled = true;
                var monoBehaviour = _runner as MonoBehaviour;
                var monoFuture = (Coroutine)_coroutine;
                if (monoBehaviour != null && monoFuture != null) {
                    Log.Debug("Cancel coroutine");
                    monoBehaviour.StopCoroutine(monoFuture);
                }
                Cleanup();
            }
        }

        public override int GetFrame() {
            return Time.frameCount;
        }
    }
}
