/*
 * Adds extension methods to ILog. Each message is prefixed with the calling file name, line and
 * member, taken from caller-info attributes, and then passed to the log's Info, Warn or Error
 * method. StartMethod and FinishMethod mark method entry and exit at Info level and describe
 * attached data by its type. The Debug methods append attached data as indented JSON. Every
 * message is built the same way: BaseMessage, then " :: ", then the content.
 */
using System;
using System.IO;
using Newtonsoft.Json;
using System.Runtime.CompilerServices;
using System.Collections.Generic;
using Newtonsoft.Json.Converters;

namespace Brarovo.Front.Api.VerifonePaymentPlugin.Extensions
{
    internal static class PluginLog
    {

        private const string StartFunction = "Start";
        private const string FinishFunction = "Finish";

        /// <summary>
        /// Callers normally leave out the last three arguments. Passing them explicitly overrides
        /// the recorded location.
        /// </summary>
        public static void StartMethod(this ILog log, string text = "", object data = null, [CallerMemberName]string functionName = "", [CallerLineNumber]long lineNumber = 0, [CallerFilePath]string filename = "")
        {
            LogMessage(BaseMessage(functionName, lineNumber, filename),
                Message(StartFunction, text, data),
                log.Info);
        }

        public static void FinishMethod(this ILog log, string text = "", object data = null, [CallerMemberName]string functionName = "", [CallerLineNumber]long lineNumber = 0, [CallerFilePath]string filename = "")
        {
            LogMessage(BaseMessage(functionName, lineNumber, filename),
                       Message(FinishFunction, text, data),
                       log.Info);
        }

        public static void DebugInfo(this ILog log, string text = "", object data = null, [CallerMemberName]string functionName = "", [CallerLineNumber]long lineNumber = 0, [CallerFilePath]string filename = "")
        {
            LogMessage(BaseMessage(functionName, lineNumber, filename),
                $"{text}:{Serialize(data)}",
                log.Info);
        }

        public static void DebugWarn(this ILog log, string text = "", object data = null, [CallerMemberName]string functionName = "", [CallerLineNumber]long lineNumber = 0, [CallerFilePath]string filename = "")
        {
            LogMessage(BaseMessage(functionName, lineNumber, filename),
                $"{text}:{Serialize(data)}",
                log.Warn);
        }

        /// <summary>
        /// A call with a string and an Exception binds to this overload rather than the object
        /// overload, because Exception is the more specific type.
        /// </summary>
        public static void DebugError(this ILog log, string text, Exception ex, [CallerMemberName]string functionName = "", [CallerLineNumber]long lineNumber = 0, [CallerFilePath]string filename = "")
        {
            LogMessage(BaseMessage(functionName, lineNumber, filename),
                $"{text}: ERROR: {ex.Message}{Environment.NewLine}{ex.InnerException?.Message}{Environment.NewLine} StackTrace: {ex?.StackTrace}",
                log.Error);
        }

        public static void DebugError(this ILog log, Exception ex, [CallerMemberName]string functionName = "", [CallerLineNumber]long lineNumber = 0, [CallerFilePath]string filename = "")
        {
            LogMessage(BaseMessage(functionName, lineNumber, filename),
                $"ERROR: {ex.Message}{Environment.NewLine}{ex.InnerException?.Message}  {Environment.NewLine}     StackTrace: {ex?.StackTrace}",
                log.Error);
        }

        /// <summary>
        /// The message writes errorText twice: "x" with no data gives "x: ERROR: x:".
        /// </summary>
        public static void DebugError(this ILog log, string errorText = "", object data = null, [CallerMemberName]string functionName = "", [CallerLineNumber]long lineNumber = 0, [CallerFilePath]string filename = "")
        {
            LogMessage(BaseMessage(functionName, lineNumber, filename),
                $"{errorText}: ERROR: {errorText}:{Serialize(data)}",
                log.Error);
        }

        //сериализация в JSON
        private static string Serialize(object data)
        {
            // Null data adds nothing. Other data adds its JSON starting on a new line, so
            // multi-line output stays readable.
            return data == null
                ? string.Empty
                : $"{Environment.NewLine}{JsonConvert.SerializeObject(data, _jsonSerializerSettings)}";
        }

        private static void LogMessage(
            string baseMessage,
            string content,
            Action<string> logMethod)
        {
            // A null delegate is skipped without logging anything.
            logMethod?.Invoke(baseMessage + " :: " + content);
        }

        private static string BaseMessage(string functionName, long lineNumber, string filename)
        {
            return $"(File: {Path.GetFileName(filename)}, line {lineNumber}), Function:: {functionName}";
        }

        private static string Message(string function, string text, object data)
        {
            string dataString = string.Empty;
            if (data != null)
            {
                // A byte array is shown as hex pairs separated by spaces, so {0x01, 0xAB} gives
                // "01 AB". Any other object is shown as its type name followed by its JSON.
                dataString = data is byte[] bytes
                    ? BitConverter.ToString(bytes).Replace('-', ' ')
                    : $"{data.GetType()} is:{Serialize(data)}";
            }

            return $"{function}:: {text}: {dataString}";
        }

        /// <summary>
        /// Gives indented output and writes enums by name. Reference loops are skipped instead of
        /// throwing, so objects with back-references can still be logged.
        /// </summary>
        private static readonly JsonSerializerSettings _jsonSerializerSettings = new JsonSerializerSettings()
        {
            ReferenceLoopHandling = ReferenceLoopHandling.Ignore,
            Formatting = Formatting.Indented,
            Converters = new List<JsonConverter>
            {
                new StringEnumConverter()
            }
        };

    }
}
