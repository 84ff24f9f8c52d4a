using Newtonsoft.Json.Linq;
using System;

namespace Patcher
{
    public static class JsonExtensions
    {
        /// <summary>
        /// True for a key that is absent (null), a JSON null or undefined, an empty string, an
        /// empty array and an empty object. false and 0 are present values.
        /// </summary>
        public static bool IsNullOrEmpty(this JToken token)
        {
            return (token == null) ||
                   (token.Type == JTokenType.Null) ||
                   (token.Type == JTokenType.Undefined) ||
                   (token.Type == JTokenType.String && token.ToString() == String.Empty) ||
                   (token.Type == JTokenType.Array && !token.HasValues) ||
                   (token.Type == JTokenType.Object && !token.HasValues);
        }
    }
}
