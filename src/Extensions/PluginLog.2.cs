/*
 * Writes entries to the host's ILog, each tagged with its caller. Every public extension builds a
 * prefix from the file, line and member that the compiler supplies through the Caller attributes.
 * It then builds a content string and passes both to LogMessage with the ILog method to use: Info,
 * Warn or Error. Attached data is written as JSON through one shared settings instance.
 * StartMethod and FinishMethod also mark their content as Start or Finish.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;

namespace Brarovo.Front.Api.VerifonePaymentPlugin.Extensions
{
    /// <summary>
    /// Класс для записи в лог
    /// </summary>
    internal static class PluginLog
    {
        private const string StartFunction = "Start";
        private const string FinishFunction = "Finish";

        /// <summary>
        /// Shared by all entries: reference loops are skipped instead of throwing, output is
        /// indented, and enums are written by name.
        /// </summary>
        private static readonly JsonSerializerSettings _jsonSerializerSettings = new JsonSerializerSettings
        {
            ReferenceLoopHandling = ReferenceLoopHandling.Ignore,
            Formatting = Formatting.Indented,
            Converters = new List<JsonConverter> {new Newtonsoft.Json.Converters.StringEnumConverter()}
        };

        /// <summary>
        /// Вывод в лог начала работы метода
        /// </summary>
        public static void StartMethod(this ILog log, string text = "", object data = null,
            [CallerMemberName] string functionName = "", [CallerLineNumber] long lineNumber = 0,
            [CallerFilePath] string filename = "")
        {
            // Callers leave functionName, lineNumber and filename unset so the compiler fills in
            // the call site; passing them overrides what the prefix reports.
            LogMessage(BaseMessage(functionName: functionName, lineNumber: lineNumber, filename: filename),
                Message(function: StartFunction, text: text, data: data),
                log.Info);
        }

        /// <summary>
        /// Вывод в лог окончания работы метода
        /// </summary>
        public static void FinishMethod(this ILog log, string text = "", object data = null,
            [CallerMemberName] string functionName = "", [CallerLineNumber] long lineNumber = 0,
            [CallerFilePath] string filename = "")
        {
            LogMessage(BaseMessage(functionName: functionName, lineNumber: lineNumber, filename: filename),
                Message(function: FinishFunction, text: text, data: data),
                log.Info);
        }

        public static void DebugInfo(this ILog log, string text = "", object data = null,
            [CallerMemberName] string functionName = "", [CallerLineNumber] long lineNumber = 0,
            [CallerFilePath] string filename = "")
        {
            // With no data the content ends in a bare colon, e.g. "Connected:".
            LogMessage(BaseMessage(functionName: functionName, lineNumber: lineNumber, filename: filename),
                text + ":" + Serialize(data),
                log.Info);
        }

        /// <summary>
        /// Вывод в лог предупреждения
        /// </summary>
        public static void DebugWarn(this ILog log, string text = "", object data = null,
            [CallerMemberName] string functionName = "", [CallerLineNumber] long lineNumber = 0,
            [CallerFilePath] string filename = "")
        {
            LogMessage(BaseMessage(functionName: functionName, lineNumber: lineNumber, filename: filename),
                text + ":" + Serialize(data),
                log.Warn);
        }

        /// <summary>
        /// Вывод в лог ошибки
        /// </summary>
        public static void DebugError(this ILog log, string text, Exception ex,
            [CallerMemberName] string functionName = "", [CallerLineNumber] long lineNumber = 0,
            [CallerFilePath] string filename = "")
        {
            // When there is no inner exception its message is empty, which leaves a blank line; ex
            // is dereferenced for Message first, so it must not be null.
            LogMessage(BaseMessage(functionName: functionName, lineNumber: lineNumber, filename: filename),
                text + ": ERROR: " + ex.Message + Environment.NewLine + ex.InnerException?.Message +
                Environment.NewLine +
                " StackTrace: " + ex?.StackTrace,
                log.Error);
        }

        public static void DebugError(this ILog log, Exception ex, [CallerMemberName] string functionName = "",
            [CallerLineNumber] long lineNumber = 0, [CallerFilePath] string filename = "")
        {
            LogMessage(BaseMessage(functionName: functionName, lineNumber: lineNumber, filename: filename),
                "ERROR: " + ex.Message + Environment.NewLine + ex.InnerException?.Message + "  " + Environment.NewLine +
                "     StackTrace: " +
                ex?.StackTrace, log.Error);
        }

        /// <summary>
        /// A call with a string and an Exception binds to the first DebugError overload, since
        /// Exception is more specific than object; this overload takes other data.
        /// </summary>
        public static void DebugError(this ILog log, string errorText = "", object data = null,
            [CallerMemberName] string functionName = "", [CallerLineNumber] long lineNumber = 0,
            [CallerFilePath] string filename = "")
        {
            LogMessage(BaseMessage(functionName: functionName, lineNumber: lineNumber, filename: filename),
                errorText + ": ERROR: " + errorText + ":" + Serialize(data), log.Error);
        }

        /// <summary>
        /// Null data yields an empty string; otherwise the JSON is preceded by a newline so it
        /// starts on its own line.
        /// </summary>
        private static string Serialize(object data)
        {
            if (data == null)
            {
                return string.Empty;
            }

            return "\n" + JsonConvert.SerializeObject(data, _jsonSerializerSettings);
        }

        private static void LogMessage(string baseMessage, string content, Action<string> logMethod)
        {
            logMethod?.Invoke(baseMessage + " :: " + content);
        }

        private static string BaseMessage(string functionName, long lineNumber, string filename)
        {
            // Only the file name is kept from the full path the compiler passes, so
            // C:\src\Extensions\ExtensionJson.cs becomes ExtensionJson.cs.
            var sb =
                $"(File: {System.IO.Path.GetFileName(filename)}, line {lineNumber}), Function:: {functionName}";

            return sb;
        }


        private static string Message(string function, string text, object data)
        {
            var dataString = string.Empty;

            if (data != null)
            {
                if (data is byte[] byteArray)
                {
                    // Byte arrays become space-separated hex pairs instead of the serializer's
                    // Base64 string, e.g. {0x1A, 0x02} gives "1A 02".
                    dataString = BitConverter.ToString(byteArray).Replace('-', ' ');
                }
                else
                {
                    // The runtime type name comes first; Serialize supplies a leading newline, so
                    // the JSON starts on the line after "is:".
                    dataString = $"{data.GetType()} is:{Serialize(data)}";
                }
            }

            return function + ":: " + text + ": " + dataString;
        }
    }
}
