// Stand-in for LitJson's LitJson.JsonMapper (JSON text to objects), handing on to System.Text.Json.
using System.Text.Json;

namespace LitJson
{
    public static class JsonMapper
    {
        static readonly JsonSerializerOptions s_options = new JsonSerializerOptions
        {
            IncludeFields = true,
        };

        /// <summary>
        /// Reads JSON text into a new T, matching JSON member names to T's public fields and properties.
        /// </summary>
        public static T ToObject<T>(string json)
        {
            return JsonSerializer.Deserialize<T>(json, s_options);
        }
    }
}
