/*
 * Adds a string extension that deserializes JSON into any type with Json.NET's default settings.
 */
using Newtonsoft.Json;

namespace Microsoft.Owin.Security.OAuth.Manager.Server
{
    public static class JsonExtensions
    {
        /// <summary>
        /// JSON 字符串转换为对象
        /// </summary>
        public static T jsontoclass<T>(this string json)
        {
            return JsonConvert.DeserializeObject<T>(json);
        }
    }
}
