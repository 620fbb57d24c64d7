/*
 * Holds two static helpers: a check for JSON text and a read of a whole stream into a string.
 */
using System.IO;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace SymeRia.Helpers
{
    public static class Utility
    {
        public static bool IsValidJson(string text)
        {
            if (string.IsNullOrWhiteSpace(text))
            {
                return false;
            }

            text = text.Trim();
            // Only an object or an array passes this step; a valid scalar such as 5 or "x" returns
            // false without being parsed.
            if (!(text.StartsWith("{") && text.EndsWith("}")) && !(text.StartsWith("[") && text.EndsWith("]")))
            {
                return false;
            }

            try
            {
                JToken.Parse(text);
                return true;
            }
            catch (JsonReaderException)
            {
                return false;
            }
        }

        public static async Task<string> StreamToStringAsync(Stream stream)
        {
            string content = null;

            // A null stream gives null, not an empty string.
            if (stream != null)
            {
                // Disposing the StreamReader also disposes the stream passed in.
                using (var reader = new StreamReader(stream))
                {
                    content = await reader.ReadToEndAsync();
                }
            }

            return content;
        }
    }
}
