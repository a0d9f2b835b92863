/*
 * Calls Newtonsoft.Json's JsonConvert with no settings of its own; JSON text that is only null
 * deserializes to default(T).
 */
using Newtonsoft.Json;
using RstInterfaces.Utils;

namespace RstUtils
{
    public class JsonConverterWrapper : IJsonConverterWrapper
    {
        public T Deserialize<T>(string json)
        {
            return JsonConvert.DeserializeObject<T>(json);
        }

        public string Serialize(object value)
        {
            return JsonConvert.SerializeObject(value);
        }
    }
}
