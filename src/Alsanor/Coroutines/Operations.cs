/*
 * Builds composable yield operations, each wrapping a head enumerator and adding behavior around
 * it: catching exceptions, running an action or a continuation enumerator once the head ends,
 * appending a final computed value, or running a finally block. Every operation has two stepping
 * modes. Plain MoveNext steps through Coroutines.FlattenMoveNext, which can replace both
 * _enumerator and the shared _stack through its ref parameters; with Future.UseProbing set,
 * MoveNext defers to Probe, which runs ahead synchronously, returns true once nothing is left and
 * false when it must wait. Abstract bases hold the stepping logic, and small subclasses supply
 * HandleException, OnComplete, GetContinuation or GetToe from delegates.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using UnityEngine;
using Alsanor.Utils;

namespace Alsanor.Coroutines {
    /// <summary>
    /// Runs the head and, on the first exception, asks HandleException for a continuation that
    /// replaces it; a second exception is always rethrown because _exceptionHandled stays set.
    /// </summary>
    public abstract class ATryCatchOperation<TOut> : AYieldOperation, IEnumerator<TOut> {
        private IEnumerator _enumerator;
        private bool _probed;
        /// <summary>
        /// True when the next value has already been fetched into _enumerator.Current by a
        /// look-ahead step and must be read without stepping again.
        /// </summary>
        private bool _lookahead;
        private bool _exceptionHandled;
        protected object _current;

        /// <summary>
        /// A null head becomes Coroutines.Empty(), so a null _enumerator means the operation has
        /// finished.
        /// </summary>
        protected ATryCatchOperation(IEnumerator head) {
            _enumerator = head ?? Coroutines.Empty();
        }

        public override bool MoveNext() {
            // Set by Probe: the value it stored in _current is reported once by this call instead
            // of stepping the head.
            if (_probed) {
                _probed = false;
                return true;
            }

            if (_enumerator == null) {
                return false;
            }

            // Returns true even when Probe found the end; the next call then sees _enumerator null
            // and returns false.
            if (Future.UseProbing) {
                Probe();
                _probed = false;
                return true;
            }

            try {
                // FlattenMoveNext can swap _enumerator and _stack, so Current is read from the
                // field after the call.
                var moveNext = Coroutines.FlattenMoveNext(ref _stack, ref _enumerator);

                if (moveNext) {
                    _current = _enumerator.Current;
                }
                return moveNext;
            }
            catch (Exception excep) {
                // HandleException writes straight into _enumerator through its out parameter, so
                // the continuation replaces the failed head; when it returns false the field is
                // still overwritten before the exception is rethrown.
                if (!_exceptionHandled && HandleException(excep, out _enumerator)) {
                    _exceptionHandled = true;

                    // The continuation is stepped within this call, so its first value is returned
                    // now; an exception it throws here is outside the try and propagates.
                    if (_enumerator != null) {
                        var moveNext = Coroutines.FlattenMoveNext(ref _stack, ref _enumerator);
                        if (moveNext) {
                            _current = _enumerator.Current;
                        }
                        return moveNext;
                    }
                    else {
                        return false;
                    }
                }
                else {
                    throw excep;
                }
            }
        }

        public override bool Probe() {
            // An operation that has already finished reports completion without touching _probed.
            if(_enumerator == null) {
                return true;   
            }
            _probed = true;

            try {
                // A held look-ahead value is consumed before probing any child, so the child is
                // only probed when nothing is held.
                var probe = _lookahead ? null : _enumerator as YieldSyncSupport;
                if (probe != null) {
                    // A child that finishes synchronously hands over its last value, and stepping
                    // resumes with the enumerator popped from _stack; with none left the whole
                    // operation is finished.
                    if (probe.Probe()) {
                        _current = _enumerator.Current;
                        _enumerator = PopEnumerator();
                        if (_enumerator == null) {
                            return true;
                        }
                    }
                    else {
                        // A child that must wait keeps control; its current value is reported and
                        // Probe returns false.
                        _current = _enumerator.Current;
                        return false;
                    }
                }

                var moveNext = _lookahead || Coroutines.FlattenMoveNext(ref _stack, ref _enumerator);
                _lookahead = false;

                if (moveNext) {
                    _current = _enumerator.Current;
                    // A Unity YieldInstruction needs the engine to wait on it, so it is reported
                    // and Probe returns false rather than continuing synchronously.
                    if (_current is YieldInstruction) {
                        return false;
                    }

                    if (Coroutines.FlattenMoveNext(ref _stack, ref _enumerator)) {
                        _lookahead = true;
                        return false;
                    }
                    _enumerator = null;
                    return true;
                }
                else {
                    // As on the success path, _enumerator is cleared so a later MoveNext reports
                    // completion.
                    _enumerator = null;
                    return true;
                }
            }
            catch (Exception e) {
                // After a handled exception Probe reports not finished and clears _probed, so no
                // stale value is reported; the continuation now in _enumerator is first stepped by
                // the next MoveNext or Probe.
                if (!_exceptionHandled && HandleException(e, out _enumerator)) {
                    _exceptionHandled = true;
                    _probed = false;
                    return false;
                }
                else {
                    throw e;
                }
            }
        }

	    /// <summary>
	    /// Return true to continue with the continuation, where null ends the operation quietly, or
	    /// false to have the original exception rethrown.
	    /// </summary>
	    protected abstract bool HandleException(Exception ex, out IEnumerator continuation);

        public void Dispose() { }

        public override object Current {
            get {
                return _current;
            }
        }

        TOut IEnumerator<TOut>.Current {
            get {
                // A _current that is not a TOut, including null, reads as default(TOut).
                if (_current is TOut) {
                    return (TOut)_current;
                }
                else {
                    return default(TOut);
                }
            }
        }
    }

    /// <summary>
    /// Common base for all operations; _stack is shared with Coroutines.FlattenMoveNext by ref, and
    /// Probe pops it to find the enumerator to resume after a child finishes synchronously.
    /// </summary>
    public abstract class AYieldOperation : IEnumerator, YieldSyncSupport {
        protected Stack<IEnumerator> _stack;

        /// <summary>
        /// True when no enumerator is waiting on _stack, whether it was never created or has been
        /// emptied.
        /// </summary>
        protected bool IsTopOfEnumerationStack {
            get {
                return _stack == null || _stack.Count == 0;
            }
        }
        public abstract bool MoveNext();
        public abstract object Current {
            get;
        }
        public abstract bool Probe();

        protected AYieldOperation() {
        }

        /// <summary>
        /// Returns null instead of letting Stack.Pop throw InvalidOperationException on an empty
        /// stack; callers treat null as the end.
        /// </summary>
        protected IEnumerator PopEnumerator() {
            if (_stack != null && _stack.Count > 0) {
                return _stack.Pop();
            }
            else {
                return null;
            }
        }

        public string GetCallInfo() {
            return string.Empty;
        }

        /// <summary>
        /// Operations cannot be restarted; Reset always throws NotSupportedException.
        /// </summary>
        public void Reset() {
            throw new NotSupportedException();
        }

        public override string ToString() {
            // Prints type name, identity hash and stack depth, e.g. FinallyOperation`1(hash)(2)
            // while two enumerators wait on _stack.
            return string.Format("{0}({1})({2})", GetType().Name, RuntimeHelpers.GetHashCode(this), _stack == null ? 0 : _stack.Count);
        }
    }

    /// <summary>
    /// Runs the head and calls OnComplete with its last value once it ends. In plain mode the end
    /// is reported as one extra step: a head yielding 1 and 2 gives true (1), true (2), true (null,
    /// after OnComplete(2)), then false.
    /// </summary>
    public abstract class AYieldWithPostActionOperation : AYieldOperation {
        private IEnumerator _enumerator;
        protected object _current;
		protected bool _probed;
        private bool _lookahead;

        protected AYieldWithPostActionOperation(IEnumerator head) {
            _enumerator = head ?? Coroutines.Empty();
        }

        public override bool MoveNext() {
            if (_probed) {
                _probed = false;
                return true;
            }
            if (_enumerator == null) {
                return false;
            }

            if (Future.UseProbing) {
                Probe();
                _probed = false;
                return true;
            }
            if (Coroutines.FlattenMoveNext(ref _stack,
                                           ref _enumerator)) {
                _current = _enumerator.Current;
                return true;
            }
            else {
                // Ending returns true with Current null; the false comes on the next call, once
                // _enumerator is null.
                OnComplete(_current);
                _enumerator = null;
                _current = null;
                return true;
            }
        }

        public override bool Probe() {
            if(_enumerator == null) {
                return true;   
            }
			_probed = true;

            var probe = _lookahead ? null : _enumerator as YieldSyncSupport;
            if (probe != null) {
                if (probe.Probe()) {
                    _current = _enumerator.Current;
                    _enumerator = PopEnumerator();
                    // Resuming from _stack comes first; OnComplete runs only when no enumerator
                    // remains.
                    if (_enumerator == null) {
                        OnComplete(_current);
                        _current = null;
                        return true;
                    }
                }
                else {
                    _current = _enumerator.Current;
                    return false;
                }
            }

            var moveNext = _lookahead || Coroutines.FlattenMoveNext(ref _stack,
                                                      ref _enumerator);
            _lookahead = false;
            if (moveNext) {
                _current = _enumerator.Current;
                if (_current is YieldInstruction) {
                    return false;
                }

                if (Coroutines.FlattenMoveNext(ref _stack,
                                               ref _enumerator)) {
                    _lookahead = true;
                    return false;
                }
                else {
                    // The head ended right after _current, so that value is the last one
                    // OnComplete receives.
                    OnComplete(_current);
                    _enumerator = null;
                    _current = null;
                    return true;
                }
            }
            else {
                // OnComplete receives the last value the head produced, or null if it produced none.
                OnComplete(_current);
                _enumerator = null;
                _current = null;
                return true;
            }
        }

        public override object Current {
            get {
                return _current;
            }
        }

        /// <summary>
        /// Called once, from whichever step reaches the end, with the last value seen.
        /// </summary>
        protected abstract void OnComplete(object result);
    }

    /// <summary>
    /// Runs the head, then keeps asking GetContinuation for the next enumerator and runs it, until
    /// GetContinuation returns null. Continuations see the last value in _current, which is how the
    /// head's result reaches them.
    /// </summary>
    public abstract class AYieldWithTailOperation<TOut> : AYieldOperation, IEnumerator<TOut> {
        private IEnumerator _enumerator;
        protected object _current;
        protected bool _probed;
        private bool _lookahead;

        protected AYieldWithTailOperation(IEnumerator head) {
            _enumerator = head ?? Coroutines.Empty();
        }

        public override bool MoveNext() {
            if (_probed) {
                _probed = false;
                return true;
            }
            // Here the null check sits in the probing branch only; the plain branch's loop ends on
            // null by itself.
            if (Future.UseProbing) {
                if (_enumerator == null) {
                    return false;
                }
                Probe();
                _probed = false;
                return true;
            }
            else {
                // An empty continuation is skipped at once by asking again. Example: head yields
                // 3, continuation yields "a": calls return 3, then "a", then false once
                // GetContinuation returns null.
                while (_enumerator != null) {
                    var moveNext = Coroutines.FlattenMoveNext(ref _stack, ref _enumerator);

                    if (moveNext) {
                        _current = _enumerator.Current;
                        return true;
                    }
                    // _current still holds the last value read, so GetContinuation can use it.
                    _enumerator = GetContinuation();
                }
                return false;
            }
        }

        /// <summary>
        /// Called each time the current enumerator runs out; returning null ends the operation. The
        /// subclasses here return their continuation on the first call and null after.
        /// </summary>
        protected abstract IEnumerator GetContinuation();

        public override bool Probe() {
            if(_enumerator == null) {
                return true;   
            }
            _probed = true;

            // One Probe can run the head and several continuations, as long as each finishes
            // without waiting.
            while (_enumerator != null) {
                var probe = _lookahead ? null : _enumerator as YieldSyncSupport;
                if (probe != null) {
                    if (probe.Probe()) {
                        _current = _enumerator.Current;
                        // An enumerator on _stack is resumed before moving on to the continuation.
                        _enumerator = PopEnumerator() ?? GetContinuation();
                    }
                    else {
                        _current = _enumerator.Current;
                        return false;
                    }
                }
                else {
                    var moveNext = _lookahead || Coroutines.FlattenMoveNext(ref _stack, ref _enumerator);
                    _lookahead = false;
                    if (moveNext) {
                        _current = _enumerator.Current;
                        if (_current is YieldInstruction) {
                            return false;
                        }

                        if (Coroutines.FlattenMoveNext(ref _stack, ref _enumerator)) {
                            _lookahead = true;
                            return false;
                        }
                        // The value just read was the last of this enumerator, so the continuation
                        // is fetched with it still in _current and the loop probes that next.
                        _enumerator = GetContinuation();
                    }
                    else {
                        _enumerator = GetContinuation();
                    }
                }
            }
            // Reached only when no enumerator is left, meaning the whole chain ran synchronously.
            return true;
        }

        public override object Current {
            get {
                return _current;
            }
        }

        TOut IEnumerator<TOut>.Current {
            get {
                if (_current is TOut) {
                    return (TOut)_current;
                }
                else {
                    return default(TOut);
                }
            }
        }

        public void Dispose() { }
    }

    /// <summary>
    /// Runs the head and, once it ends, makes GetToe's value the final Current. Plain MoveNext
    /// returns true for the toe step too: a head yielding 1 with a toe of x + 1 gives 1, then 2,
    /// then false.
    /// </summary>
    public abstract class AYieldWithToeOperation<TOut> : AYieldOperation, IEnumerator<TOut> {
        private IEnumerator _enumerator;
        protected object _current;
        protected bool _probed;
        private bool _lookahead;

        protected AYieldWithToeOperation(IEnumerator head) {
            _enumerator = head ?? Coroutines.Empty();
        }

        public override bool MoveNext() {
            if (_probed) {
                _probed = false;
                return true;
            }
            if (_enumerator == null) {
                return false;
            }

            if (Future.UseProbing) {
                Probe();
                _probed = false;
                return true;
            }

            var moveNext = Coroutines.FlattenMoveNext(ref _stack, ref _enumerator);
            if (moveNext) {
                _current = _enumerator.Current;
            }
            else {
                // GetToe reads _current, still the last head value, before it is overwritten with
                // the toe.
                _current = GetToe();
                _enumerator = null;
            }
            return true;
        }

        public override bool Probe() {
            if(_enumerator == null) {
                return true;   
            }
            _probed = true;

            var probe = _lookahead ? null : _enumerator as YieldSyncSupport;
            if (probe != null) {
                if (probe.Probe()) {
                    _current = _enumerator.Current;
                    _enumerator = PopEnumerator();
                    if (_enumerator == null) {
                        _current = GetToe();
                        return true;
                    }
                }
                else {
                    _current = _enumerator.Current;
                    return false;
                }
            }

            var moveNext = _lookahead || Coroutines.FlattenMoveNext(ref _stack, ref _enumerator);
            _lookahead = false;
            if (moveNext) {
                _current = _enumerator.Current;
                if (_current is YieldInstruction) {
                    return false;
                }

                if (Coroutines.FlattenMoveNext(ref _stack, ref _enumerator)) {
                    _lookahead = true;
                    return false;
                }
                else {
                    // No value follows, so the one in _current is the last and is handed to GetToe
                    // before being replaced.
                    _current = GetToe();
                    _enumerator = null;
                    return true;
                }
            }
            else {
                _current = GetToe();
                _enumerator = null;
                return true;
            }
        }

        public override object Current {
            get {
                return _current;
            }
        }

        TOut IEnumerator<TOut>.Current {
            get {
                if (_current is TOut) {
                    return (TOut)_current;
                }
                else {
                    return default(TOut);
                }
            }
        }

        public void Dispose() { }

        /// <summary>
        /// Called once when the head ends; it can read _current to compute the final value.
        /// </summary>
        protected abstract TOut GetToe();
    }

    /// <summary>
    /// Runs the head and invokes _finallyBlock when it ends, or before rethrowing an exception it
    /// throws.
    /// </summary>
    public class FinallyOperation<T> : AYieldOperation, IEnumerator<T> {
        private IEnumerator _enumerator;
        private Action _finallyBlock;
        private bool _probed;
        private bool _lookahead;
        protected object _current;

        public FinallyOperation(IEnumerator head, Action finallyBlock) {
            _enumerator = head ?? Coroutines.Empty();
            _finallyBlock = finallyBlock;
        }

        public override bool MoveNext() {
            if (_probed) {
                _probed = false;
                return true;
            }

            if (_enumerator == null) {
                return false;
            }

            if (Future.UseProbing) {
                Probe();
                _probed = false;
                return true;
            }

            try {
                var moveNext = Coroutines.FlattenMoveNext(ref _stack, ref _enumerator);

                if (moveNext) {
                    _current = _enumerator.Current;
                }
                else if (_finallyBlock != null) {
                    // Plain MoveNext does not clear _enumerator at the end, so later calls reach
                    // this branch again; clearing the delegate keeps the block from running twice.
                    _finallyBlock();
                    _finallyBlock = null;
                }
                // In plain mode the end is returned as false directly, unlike the post-action and
                // toe operations.
                return moveNext;
            }
            catch (Exception e) {
                _finallyBlock();
                throw e;
            }
        }

        public override bool Probe() {
            if(_enumerator == null) {
                return true;   
            }
            
            try {
                _probed = true;
                var probe = _lookahead ? null : _enumerator as YieldSyncSupport;
                if (probe != null) {
                    if (probe.Probe()) {
                        _current = _enumerator.Current;
                        _enumerator = PopEnumerator();
                        if (_enumerator == null) {
                            // The finally block runs as soon as the last enumerator finishes,
                            // before Probe reports the end.
                            _finallyBlock();
                            return true;
                        }
                    }
                    else {
                        _current = _enumerator.Current;
                        return false;
                    }
                }

                var moveNext = _lookahead || Coroutines.FlattenMoveNext(ref _stack, ref _enumerator);
                _lookahead = false;

                if (moveNext) {
                    _current = _enumerator.Current;
                    if (_current is YieldInstruction) {
                        return false;
                    }

                    if (Coroutines.FlattenMoveNext(ref _stack, ref _enumerator)) {
                        _lookahead = true;
                        return false;
                    }
                    _finallyBlock();
                    _enumerator = null;
                    return true;
                }
                else {
                    _finallyBlock();
                    _enumerator = null;
                    return true;
                }
            }
            catch (Exception e) {
                // Any failure while probing runs the finally block before the exception
                // propagates.
                _finallyBlock();
                throw e;
            }
        }

        public void Dispose() { }

        public override object Current {
            get {
                return _current;
            }
        }

        T IEnumerator<T>.Current {
            get {
                if (_current is T) {
                    return (T)_current;
                }
                else {
                    return default(T);
                }
            }
        }
    }

    /// <summary>
    /// Lets the handler observe the exception, then returns false so the base rethrows it.
    /// </summary>
    public class RethrowOperation<T> : ATryCatchOperation<T> {
        private readonly Action<Exception> _handler;

        public RethrowOperation(IEnumerator head, Action<Exception> handler) :
                                base(head) {
            _handler = handler;
        }

        protected override bool HandleException(Exception ex, out IEnumerator continuation) {
            _handler(ex);
            // The null continuation also clears _enumerator in the base before the rethrow.
            continuation = null;
            return false;
        }
    }

    /// <summary>
    /// Swallows the first exception after passing it to the handler; the null continuation ends the
    /// operation without further values.
    /// </summary>
    public class TryCatchOperationWithAction : ATryCatchOperation<object> {
        private readonly Action<Exception> _handler;

        public TryCatchOperationWithAction(IEnumerator head, Action<Exception> handler) :
                                           base(head) {
            _handler = handler;
        }

        protected override bool HandleException(Exception ex, out IEnumerator continuation) {
            _handler(ex);
            continuation = null;
            return true;
        }
    }

    /// <summary>
    /// The handler's enumerator takes over from the failed head for the rest of the run.
    /// </summary>
    public class TryCatchWithTailOperation<TOut> : ATryCatchOperation<TOut> {
        private readonly Func<Exception, IEnumerator<TOut>> _handler;

        public TryCatchWithTailOperation(IEnumerator head, Func<Exception, IEnumerator<TOut>> handler) :
                                         base(head) {
            _handler = handler;
        }

        protected override bool HandleException(Exception ex, out IEnumerator continuation) {
            continuation = _handler(ex);
            return true;
        }
    }

    /// <summary>
    /// Handles only exceptions that are ExceptionT or derive from it; any other type is rethrown
    /// untouched.
    /// </summary>
    public class TryCatchWithTailOperation<ExceptionT, TOut> : ATryCatchOperation<TOut> where ExceptionT : Exception {
        private readonly Func<ExceptionT, IEnumerator<TOut>> _handler;

        public TryCatchWithTailOperation(IEnumerator head, Func<ExceptionT, IEnumerator<TOut>> handler) :
                                         base(head) {
            _handler = handler;
        }

        protected override bool HandleException(Exception ex, out IEnumerator continuation) {
            var che = ex as ExceptionT;
            if (che != null) {
                continuation = _handler(che);
                return true;
            }
            else {
                continuation = null;
                return false;
            }
        }
    }

    /// <summary>
    /// The handler's value is wrapped by Coroutines.Yield into the continuation, so it becomes the
    /// operation's next value.
    /// </summary>
    public class TryCatchWithToeOperation<TOut> : ATryCatchOperation<TOut> {
        private readonly Func<Exception, TOut> _handler;

        public TryCatchWithToeOperation(IEnumerator head, Func<Exception, TOut> handler) :
                                        base(head) {
            _handler = handler;
        }

        protected override bool HandleException(Exception ex, out IEnumerator continuation) {
            continuation = Coroutines.Yield(_handler(ex));
            return true;
        }
    }

    /// <summary>
    /// Like the untyped version, but exceptions that are not ExceptionT are rethrown.
    /// </summary>
    public class TryCatchWithToeOperation<ExceptionT, TOut> : ATryCatchOperation<TOut> where ExceptionT : Exception {
        private readonly Func<ExceptionT, TOut> _handler;

        public TryCatchWithToeOperation(IEnumerator head, Func<ExceptionT, TOut> handler) :
                                        base(head) {
            _handler = handler;
        }

        protected override bool HandleException(Exception ex, out IEnumerator continuation) {
            var che = ex as ExceptionT;
            if (che != null) {
                continuation = Coroutines.Yield(_handler(che));
                return true;
            }
            else {
                continuation = null;
                return false;
            }
        }
    }

    /// <summary>
    /// Unlike YieldWithTailOperation1, this casts _current directly, so a last value that is not a
    /// TIn throws InvalidCastException instead of falling back to default.
    /// </summary>
    public class YieldOperationFunc2<TIn, TOut> : AYieldWithTailOperation<TOut> {
        private Func<TIn, IEnumerator<TOut>> _continuation;

        public YieldOperationFunc2(IEnumerator head, Func<TIn, IEnumerator<TOut>> next) :
                                   base(head) {
            _continuation = next;
        }

        protected override IEnumerator GetContinuation() {
            if (_continuation != null) {
                var enumerator = _continuation((TIn)_current);
                _continuation = null;
                return enumerator;
            }
            return null;
        }
    }

    public class YieldWithPostActionOperation : AYieldWithPostActionOperation {
        private readonly Action _onComplete;

        public YieldWithPostActionOperation(IEnumerator head, Action next) :
                                            base(head) {
            _onComplete = next;
        }

        /// <summary>
        /// The head's last value is ignored.
        /// </summary>
        protected override void OnComplete(object result) {
            _onComplete();
        }
    }

    /// <summary>
    /// Passes the head's last value to the action as a TIn.
    /// </summary>
    public class YieldWithPostActionOperation<TIn> : AYieldWithPostActionOperation {
        private readonly Action<TIn> _onComplete;

        public YieldWithPostActionOperation(IEnumerator<TIn> head, Action<TIn> next) :
                                            base(head) {
            _onComplete = next;
        }

        protected override void OnComplete(object result) {
            // A mismatched or missing value is logged and default(TIn) passed instead; a head that
            // yielded nothing gives null, so an int handler receives 0.
            var tIn = default(TIn);
            if (result is TIn) {
                tIn = (TIn)result;
            }
            else {
                Log.DebugFormatted("Continuation Mismatch: {0} is not a {1}. You probably have an empty enumerator in your chain.",
                                    new object[] { result, typeof(TIn) });
            }
            _onComplete(tIn);
        }
    }

    /// <summary>
    /// tail coroutine with coroutine result
    /// </summary>
    class YieldWithTailOperation1 : AYieldWithTailOperation<object> {
        /// <summary>
        /// The continuation takes no input and is called once, after the head ends.
        /// </summary>
        private Func<IEnumerator> _continuation;

        public YieldWithTailOperation1(IEnumerator head, Func<IEnumerator> next) :
                                       base(head) {
            _continuation = next;
        }

        protected override IEnumerator GetContinuation() {
            if (_continuation != null) {
                var enumerator = _continuation();
                _continuation = null;
                return enumerator;
            }
            return null;
        }
    }

    /// <summary>
    /// tail coroutine with result (IN)
    /// </summary>
    class YieldWithTailOperation1<TIn> : AYieldWithTailOperation<object> {
        private Func<TIn, IEnumerator> _continuation;

        public YieldWithTailOperation1(IEnumerator head, Func<TIn, IEnumerator> next) :
                                       base(head) {
            _continuation = next;
        }

        protected override IEnumerator GetContinuation() {
            if (_continuation != null) {
                // Same fallback as the post action: a last value that is not a TIn is logged and
                // default(TIn) is used.
                var tIn = default(TIn);
                if (_current is TIn) {
                    tIn = (TIn)_current;
                }
                else {
                    Log.DebugFormatted("Continuation Mismatch: {0} is not a {1}. You probably have an empty enumerator in your chain.",
                                        new object[] { _current, typeof(TIn) });
                }

                var enumerator = _continuation(tIn);
                _continuation = null;
                return enumerator;
            }
            return null;
        }
    }

    /// <summary>
    /// tail callback with result (In,Out)
    /// </summary>
    class YieldWithTailOperation1<TIn, TOut> : AYieldWithTailOperation<TOut> {
        private Func<TIn, IEnumerator<TOut>> _continuation;

        public YieldWithTailOperation1(IEnumerator head, Func<TIn, IEnumerator<TOut>> next) :
                                       base(head) {
            _continuation = next;
        }

        /// <summary>
        /// Same fallback as the single-parameter version; the returned enumerator supplies TOut
        /// values.
        /// </summary>
        protected override IEnumerator GetContinuation() {
            if (_continuation != null) {
                var tIn = default(TIn);
                if (_current is TIn) {
                    tIn = (TIn)_current;
                }
                else {
                    Log.DebugFormatted("Continuation Mismatch: {0} is not a {1}. You probably have an empty enumerator in your chain.",
                                        new object[] { _current, typeof(TIn) });
                }

                var enumerator = _continuation(tIn);
                _continuation = null;
                return enumerator;
            }
            return null;
        }
    }

    /// <summary>
    /// The continuation ignores the head's last value.
    /// </summary>
    class YieldWithTailOperation2<TOut> : AYieldWithTailOperation<TOut> {
        private Func<IEnumerator<TOut>> _continuation;

        public YieldWithTailOperation2(IEnumerator head, Func<IEnumerator<TOut>> next) :
                                      base(head) {
            _continuation = next;
        }

        protected override IEnumerator GetContinuation() {
            if (_continuation != null) {
                var enumerator = _continuation();
                _continuation = null;
                return enumerator;
            }
            return null;
        }
    }

    public class YieldWithToeOperation<TOut> : AYieldWithToeOperation<TOut> {
        private Func<TOut> _continuation;

        public YieldWithToeOperation(IEnumerator head, Func<TOut> continuation) :
                                     base(head) {
            _continuation = continuation;
        }

        protected override TOut GetToe() {
            // The head's values are ignored; the delegate alone supplies the final value.
            var result = _continuation();
            _continuation = null;
            return result;
        }
    }

    /// <summary>
    /// Maps the head's last TIn value through the delegate to produce the final TOut.
    /// </summary>
    public class YieldWithToeOperation<TIn, TOut> : AYieldWithToeOperation<TOut> {
        private Func<TIn, TOut> _continuation;

        public YieldWithToeOperation(IEnumerator<TIn> head, Func<TIn, TOut> continuation) :
                                     base(head) {
            _continuation = continuation;
        }

        protected override TOut GetToe() {
            // A mismatched last value is logged with GetCallInfo and replaced by default(TIn)
            // before the delegate runs.
            var tIn = default(TIn);
            if (_current is TIn) {
                tIn = (TIn)_current;
            }
            else {
                Log.DebugFormatted("Continuation Mismatch: {0}: {1} is not a {2}. You probably have an empty enumerator in your chain.",
                                   new object[] { GetCallInfo(), _current, typeof(TIn) });
            }

            var result = _continuation(tIn);
            _continuation = null;
            return result;
        }
    }
}
