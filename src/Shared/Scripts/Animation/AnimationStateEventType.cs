/*
 * Declares two animation state event kinds: None, the default zero value, and Enter.
 */
namespace Shared.Scripts.Animation
{
    public enum AnimationStateEventType
    {
        None,
        Enter
    }
}
