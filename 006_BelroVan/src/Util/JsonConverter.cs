/*
 * Thin wrappers over Newtonsoft's JsonConvert with default settings; FromJson is an extension, so
 * it reads as json.FromJson<T>().
 */
using Newtonsoft.Json;

namespace BelroVan.Util
{
    public static class JsonConverter
    {
        public static string ToJson(object value)
        {
            return JsonConvert.SerializeObject(value);
        }

        public static T FromJson<T>(this string json)
        {
            return JsonConvert.DeserializeObject<T>(json);
        }
    }
}
