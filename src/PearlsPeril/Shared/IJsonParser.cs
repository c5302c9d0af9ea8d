/*
 * Declares JSON deserialization into a given type and serialization of any object.
 */
namespace PearlsPeril.Shared
{
    public interface IJsonParser
    {
        T ToObject<T>(string json);
        string ToJson(object obj);
    }
}
