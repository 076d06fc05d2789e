/*
 * Reads JSON text into typed objects without throwing, and reports a failure through the returned
 * flag and an error text. It also writes terminal parameter lists as JSON-like text.
 */
using CardPay;
using Newtonsoft.Json;
using System;
using System.Text;

namespace Brarovo.Front.Api.VerifonePaymentPlugin.Extensions
{
    internal static class ExtensionJson
    {
        /// <summary>
        /// Ignore is also the Newtonsoft.Json default, so JSON fields with no matching member are
        /// skipped.
        /// </summary>
        private static readonly JsonSerializerSettings _settings = new JsonSerializerSettings()
        {
            MissingMemberHandling = MissingMemberHandling.Ignore
        };

        internal static bool TryParseJson<T>(this string obj, out T result, out string error)
        {
            error = string.Empty;
            // Null, empty or whitespace input fails at once with the resource message and writes
            // no log entry.
            if (string.IsNullOrWhiteSpace(obj))
            {
                error = Resources.Resource.SterilizeEmptyParameters;
                result = default(T);
                return false;
            }
            try
            {
                T res = JsonConvert.DeserializeObject<T>(obj, _settings);
                // The input "null" deserializes to null. The throw sends it to the general catch,
                // which gives the error "Error: Null DeserializeObject".
                if (res == null)
                {
                    throw new Exception("Null DeserializeObject");
                }
                result = res;
                return true;
            }
            catch (JsonException exception)
            {
                // Both catch blocks log the full input text together with the exception.
                PluginLog.DebugError(PluginContext.Log, $"JSON parse error: {exception.Message}, data: {obj}", exception);
                error = "JSON Error: " + exception.Message;
            }
            catch (Exception ex)
            {
                PluginLog.DebugError(PluginContext.Log, $"General error in TryParseJson: {ex.Message}, data: {obj}", ex);
                error = "Error: " + ex.Message;
            }
            result = default(T);
            return false;
        }

        /// <summary>
        /// Inserts each name and value as they are between quotes, and follows every pair with a
        /// comma and a line break, the last pair included. For example, one pair a=1 gives an
        /// opening brace, the line "a": "1", and a closing brace.
        /// </summary>
        internal static string ConvertToJsonString(this Parameters parameters)
        {
            var sb = new StringBuilder();
            sb.Append("{\r\n "); //Отступ для лучшего восприятия
            foreach (var A in parameters)
            {
                sb.Append("\"" + A.name + "\": \"" + A.value + "\",\r\n");
            }
            sb.Append("}");
            return sb.ToString();
        }

    }
}
