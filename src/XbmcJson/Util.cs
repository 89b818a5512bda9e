using System.Collections.Generic;
using Newtonsoft.Json.Linq;

namespace XbmcJson
{
    class Util
    {
        /// <summary>
        /// Returns obj's value as text. An array gives its items joined by ", ", so ["a","b"]
        /// becomes "a, b". An object gives the value under the key named by otherwise. Other token
        /// types give an empty string.
        /// </summary>
        public static string GetValueString(JToken obj, string otherwise)
        {
            //
            // Return a value from a JToken object, if it is an array, return the items
            // joined by comma.
            //
            if (obj.Type == JTokenType.Array)
            {
                var arr = new List<string>();
                foreach (JToken v in obj.Value<JArray>())
                {
                    arr.Add(v.Value<JValue>().Value.ToString());
                }
                return string.Join(", ", arr);
            }
            else if (obj.Type == JTokenType.Object)
            {
                return obj[otherwise].Value<JValue>().Value.ToString();
            }
            // Reached only when the token is neither an array nor an object. With a debugger
            // attached this pauses here before the empty string is returned.
            if (System.Diagnostics.Debugger.IsAttached)
                System.Diagnostics.Debugger.Break();
            return "";
        }
    }
}
