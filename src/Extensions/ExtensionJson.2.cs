/*
 * Parses JSON text into objects, reporting failure through a flag and an error text instead of
 * throwing, and logging each failure. Also renders terminal parameter lists as JSON-like text.
 */
using System;
using System.Text;
using Newtonsoft.Json;
using Brarovo.Front.Api.VerifonePaymentPlugin.Resources;

namespace Brarovo.Front.Api.VerifonePaymentPlugin.Extensions
{
    internal static class ExtensionJson
    {
        /// <summary>
        /// Properties in the JSON that have no matching member are ignored rather than failing the
        /// parse.
        /// </summary>
        private static readonly JsonSerializerSettings _settings = new JsonSerializerSettings
        {
            MissingMemberHandling = MissingMemberHandling.Ignore
        };

        /// <summary>
        /// Returns false with default(T) and an error text for blank input, for malformed JSON, and
        /// for JSON that deserializes to null, such as the literal null; only a non-null value
        /// returns true.
        /// </summary>
        internal static bool TryParseJson<T>(this string obj, out T result, out string error)
        {
            error = string.Empty;
            if (string.IsNullOrWhiteSpace(obj))
            {
                error = Resource.SterilizeEmptyParameters;
                result = default(T);
                return false;
            }

            try
            {
                var value = JsonConvert.DeserializeObject<T>(obj, _settings);
                if (value == null)
                {
                    // Thrown so that a null result falls into the general catch below, which gives
                    // the error "Error: Null DeserializeObject".
                    throw new Exception("Null DeserializeObject");
                }

                result = value;
                return true;
            }
            catch (JsonException ex)
            {
                PluginContext.Log.DebugError("JSON parse error: " + ex.Message + ", data: " + obj, ex);
                error = "JSON Error: " + ex.Message;
            }
            catch (Exception ex)
            {
                PluginContext.Log.DebugError("General error in TryParseJson: " + ex.Message + ", data: " + obj, ex);
                error = "Error: " + ex.Message;
            }

            result = default(T);
            return false;
        }

        internal static string ConvertToJsonString(this CardPay.Parameters parameters)
        {
            var builder = new StringBuilder();
            builder.Append("{\r\n ");
            foreach (CardPay.Param param in parameters)
            {
                builder.Append("\"" + param.name + "\": \"" + param.value + "\",\r\n");
            }

            builder.Append("}");
            return builder.ToString();
        }
    }
}
