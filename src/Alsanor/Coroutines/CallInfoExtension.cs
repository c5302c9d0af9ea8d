/*
 * Returns an object's call info if it is a CallInfoProvider, otherwise null, including for null.
 */
namespace Alsanor.Coroutines {
    public static class CallInfoExtension {
        public static string GetCallInfo(this object obj) {
            var abstractWrapper = obj as CallInfoProvider;
            return abstractWrapper == null ? null : abstractWrapper.GetCallInfo();
        }
    }
}
