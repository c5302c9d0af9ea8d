/*
 * Exposes a head enumerator as an IEnumerator<TOut>, passing its values through unchanged.
 * Normally MoveNext steps the head through Coroutines.FlattenMoveNext; with Future.UseProbing set
 * it defers to Probe, which runs ahead synchronously where it can. Probe leaves its value in
 * _current and sets _probed, so the next MoveNext reports that value rather than stepping again.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace Alsanor.Coroutines {
    public class CastEnumerator<TOut> : AYieldOperation, IEnumerator<TOut> {
        private IEnumerator _enumerator;
        protected object _current;
        protected bool _probed;
        private bool _lookahead;

        public CastEnumerator(IEnumerator head) {
            _enumerator = head ?? Coroutines.Empty();
        }

        public override bool MoveNext() {
            // A pending _probed flag means a Probe already stored a value in _current; this call
            // reports it once without stepping.
            if (_probed) {
                _probed = false;
                return true;
            }
            if (_enumerator == null) {
                return false;
            }

            // In probing mode this step returns true even when Probe reached the end; the
            // following call then finds _enumerator null and returns false.
            if (Future.UseProbing) {
                Probe();
                _probed = false;
                return true;
            }
            if (_lookahead || Coroutines.FlattenMoveNext(ref _stack, ref _enumerator)) {
                _lookahead = false;
                _current = _enumerator.Current;
                return true;
            }
            else {
                _enumerator = null;
                return false;
            }
        }

        public override bool Probe() {
            _probed = true;

            var probe = _lookahead ? null : _enumerator as YieldSyncSupport;
            if (probe != null) {
                if (probe.Probe()) {
                    _current = _enumerator.Current;
                    _enumerator = PopEnumerator();
                    if (_enumerator == null) {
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
                // A Unity YieldInstruction has to be handed to the engine, so the value is
                // reported and Probe returns false to say it is not finished.
                if (_current is YieldInstruction) {
                    return false;
                }

                // A second step checks whether the value just read was the last one; if more
                // remain, the next value is held for the following step.
                if (Coroutines.FlattenMoveNext(ref _stack, ref _enumerator)) {
                    _lookahead = true;
                    return false;
                }
                _enumerator = null;
                return true;
            }
            else {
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
                // A value that is not a TOut, including null, reads as default(TOut), e.g. 0 when
                // TOut is int.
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
}
