/*
 * Declares an interface with one method, GetCallInfo, which returns a string.
 */
namespace Alsanor.Coroutines {
    public interface CallInfoProvider {
        string GetCallInfo();
    }
}
