/*
 * Free-form criterion value; the scene-played strategy reads it as text.
 */
namespace PearlsPeril.Shared.Matcher
{
    public class CustomValueOperation
    {
        public object value;
    }
}
