/*
 * Converts a possibly missing JSON token to T, returning default(T), such as null or 0, when the
 * token itself is null instead of throwing.
 */
using Newtonsoft.Json.Linq;

namespace FenreLio
{
    static class Extentions
    {
        public static T ToObjectOrDefault<T>(this JToken token)
        {
            if (token == null)
                return default(T);
            return token.ToObject<T>();
        }
    }
}
