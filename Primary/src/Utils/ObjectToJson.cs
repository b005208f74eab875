/*
 * Extension helpers for Newtonsoft.Json round-trips and emptiness tests. Serialization and
 * deserialization failures are swallowed and give an empty string or null instead of an exception.
 */
using Newtonsoft.Json;

namespace Primary.Utils
{
    public static class ObjectToJson
    {
        public static string ToJson(this object input)
        {
            if (input == null) return string.Empty;

            try
            {
                return JsonConvert.SerializeObject(input);
            }
            catch
            {
                return string.Empty;
            }
        }

        /// <summary>
        /// The class constraint lets null stand for empty input or invalid JSON.
        /// </summary>
        public static T ToObject<T>(this string input) where T : class
        {
            if (string.IsNullOrEmpty(input)) return null;
            try
            {
                return JsonConvert.DeserializeObject<T>(input);
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// An empty string counts as null here, so "" gives false, while any non-string object,
        /// even an empty collection, gives true.
        /// </summary>
        public static bool IsNotNull(this object input)
        {
            if (input is string)
            {
                return !string.IsNullOrEmpty(input.ToString());
            }

            return input != null;
        }

        public static bool IsNull(this object input)
        {
            if (input is string)
            {
                return string.IsNullOrEmpty(input.ToString());
            }

            return input == null;
        }
    }
}
