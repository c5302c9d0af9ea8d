/*
 * Reports on the static Current context's stack of enumerators for debugging. Each method walks
 * _executionStack from the top down, since a Stack<T> enumerates in pop order, and returns null or
 * logs nothing when Current is null.
 */
using System.Collections;
using System.Collections.Generic;
using System;
using System.Text;
using System.Runtime.CompilerServices;
using Alsanor.Utils;

namespace Alsanor.Coroutines {
    public class ExecutionContext {
        public static ExecutionContext Current = null;
        private Stack<IEnumerator> _executionStack = new Stack<IEnumerator>();

        public static string GetDebugCallInfo() {
            var context = Current;
            if (context != null) {
                // The first non-null call info found from the top wins; enumerators that are not
                // CallInfoProviders give null and are skipped.
                foreach (var enumerator in context._executionStack) {
                    var callInfo = enumerator.GetCallInfo();
                    if (callInfo != null) {
                        return callInfo;
                    }
                }
            }
            return null;
        }

        public static string GetTrace() {
            var context = Current;
            if (context != null) {
                StringBuilder sb = new StringBuilder();
                foreach (var enumerator in context._executionStack) {
                    var callInfo = enumerator.GetCallInfo();
                    // Each line holds the runtime type, the identity hash from
                    // RuntimeHelpers.GetHashCode, which ignores GetHashCode overrides, and the
                    // call info, printed empty when null; an empty stack gives an empty string.
                    sb.Append(String.Format("{0} ({1}) from: {2}\n", enumerator.GetType(), RuntimeHelpers.GetHashCode(enumerator), callInfo));
                }
                return sb.ToString();
            }
            return null;
        }

        public static void Dump() {
            var context = Current;
            if (context != null) {
                foreach (var enumerator in context._executionStack) {
                    var callInfo = enumerator.GetCallInfo();
                    Log.Debug(String.Format("{0} ({1}) from: {2}", enumerator.GetType(), RuntimeHelpers.GetHashCode(enumerator), callInfo));
                }
            }
        }
    }
}
