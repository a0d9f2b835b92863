/*
 * Turns JSON text into a typed object and any object back into JSON.
 */
namespace RstInterfaces.Utils
{
    public interface IJsonConverterWrapper
    {
        T Deserialize<T>(string json);

        string Serialize(object value);
    }
}
