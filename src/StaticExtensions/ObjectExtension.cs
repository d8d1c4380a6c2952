/*
 * Serializes objects to JSON text, optionally Base64-encoded over UTF-8, and reads them back.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace PaintCraft.StaticExtensions
{
    public static class ObjectExtension
    {
        public static string ToJson(this object sender)
        {
            return JsonConvert.SerializeObject(sender);
        }

        public static T ToObject<T>(this string sender)
        {
            return JsonConvert.DeserializeObject<T>(sender);
        }

        public static T ToBase64Object<T>(this string sender)
        {
            var base64EncodedBytes = Convert.FromBase64String(sender);
            return JsonConvert.DeserializeObject<T>(Encoding.UTF8.GetString(base64EncodedBytes));
        }

        public static string ToJson64(this object sender)
        {
            var jsonText = JsonConvert.SerializeObject(sender);

            return Convert.ToBase64String(Encoding.UTF8.GetBytes(jsonText));
        }

        /// <summary>
        /// The "=" padding is swapped for "_", a character the standard Base64 alphabet never uses,
        /// so ToMinecraf64Object can undo the swap exactly.
        /// </summary>
        public static string ToMinecraft64(this object sender)
        {
            return sender.ToJson64().Replace("=", "_");
        }

        public static T ToMinecraf64Object<T>(this string sender)
        {
            return sender.Replace("_", "=").ToBase64Object<T>();
        }

        /// <summary>
        /// Yields ceiling(length / chunkSize) pieces, with only the last one shorter: a length of
        /// 10 and a chunk size of 4 give pieces of 4, 4 and 2, and an empty string gives none.
        /// </summary>
        public static IEnumerable<string> SplitByChunk(this string str, int chunkSize)
        {
            return Enumerable.Range(0, (int)Math.Ceiling(str.Length / (float)chunkSize))
                .Select(i => str.Substring(i * chunkSize, Math.Min((str.Length - i * chunkSize), chunkSize)));
        }        
    }
}
