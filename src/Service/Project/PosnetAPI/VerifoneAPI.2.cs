/*
 * Runs one request to a card terminal through PosApi: Action opens the connection, pushes each
 * key/value setting, sends the requested action, then polls for replies until one ends the
 * exchange, and it closes the connection however it finishes. Each step reports failure through a
 * false return plus an error text instead of throwing, and exceptions inside Action are turned
 * into the same false-and-message form. The terminal log path is resolved once at construction and
 * handed to every open call. Data-carrying replies are flattened into JSON and parsed into a
 * Result, which the caller receives through an out parameter.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Brarovo.Front.Api.VerifonePaymentPlugin.Interfaces;
using Brarovo.Front.Api.VerifonePaymentPlugin.Extensions;
using CardPay;
using Brarovo.Front.Api.VerifonePaymentPlugin.Models;
using Brarovo.Front.Api.UI;
using Brarovo.Front.Api.VerifonePaymentPlugin.Resources;
using IPluginContextWrapper = Brarovo.Front.Api.VerifonePaymentPlugin.Interfaces.IPluginContextWrapper;

namespace Brarovo.Front.Api.VerifonePaymentPlugin.Service.Project.PosnetAPI
{
    /// <summary>
    /// Класс для работы с api verifone.
    /// </summary>
    internal sealed class VerifoneAPI : IDisposable, IVerifoneAPI
    {
        #region VerifoneAPI Fields

        //Путь для сохранения лога.
        private readonly ISettingsProvider _settingsProvider;
        /// <summary>
        /// Full path of the terminal log, fixed at construction by GetPathSaveLogFromTerminal and
        /// passed to each posOpen call.
        /// </summary>
        private readonly string _logPathName;
        //Имя логового файла.
        private const string _nameLogTxt = "LogTerminal.txt";
        //Экземпляр IPluginContext аn interface for accessing data or settings.
        private readonly ILog _log;
        /// <summary>
        /// Single PosApi instance shared by all calls; each Action opens and closes it, so a second
        /// Action started before the first returns would use and close the same connection.
        /// </summary>
        private readonly PosApi _posApi;
        #endregion
        #region Static Fields
        //Для получения пути для сохранения лога.
        private static readonly string[] _relativePathToCashServerLogs = { _upOneLevel, _upOneLevel, _folderName, "VerifonePaymentPluginLogTerminal.txt" };
        /// <summary>
        /// The static array above uses these constants before their declaration, which works
        /// because const values are fixed at compile time.
        /// </summary>
        private const string _upOneLevel = "..";
        private const string _folderName = "Logs";

        #endregion
        #region Constructors

        /// <summary>
        /// The log path is computed before the log and PosApi fields are set; this works because
        /// GetPathSaveLogFromTerminal is static and uses none of them. A null posApi is accepted
        /// here and only reported later by EnsureConnection.
        /// </summary>
        public VerifoneAPI(PosApi posApi, ISettingsProvider settingsProvider, IPluginContextWrapper pluginContext)
        {
            _settingsProvider = settingsProvider;
            _logPathName = GetPathSaveLogFromTerminal();
            _log = pluginContext.Log;

            _posApi = posApi;
        }

        #endregion

        #region VerifoneAPI Private Methods

        /// <summary>
        /// Выполняет запрос настроеный  в параметре posApiAction
        /// </summary>
        /// <param name="posSetParameters">параметры и их значения, которые хотим установить</param>
        /// <param name="merchantSettings">настройки подключения к терминалу</param>
        /// <param name="posApiAction">действия с платежкой</param>
        /// <param name="viewManager">Окно.</param>
        /// <param name="result">Класс Result</param>
        /// <param name="error">response ECHO 3 верифона</param>
        /// <returns>
        /// True - если нем ошибков при проведение actiona.
        /// False - в остальных случаях.</returns>
        public bool Action(Dictionary<string, string> posSetParameters, MerchantSettings merchantSettings, PosApi.Action posApiAction, IViewManager viewManager, out Result result, out string error)
        {
            _log.DebugInfo("Start");
            // Result starts as null so early failures return no Result, but ProcessResponse can
            // still leave a parsed Result when it fails, for example on a resOK reply.
            result = null;
            try
            {
                // Steps run strictly in order and stop at the first failure; the failing step's
                // out error reaches the caller, while Fail only logs a step label alongside it.
                if (!EnsureConnection(merchantSettings, out error))
                    return Fail(Resource.Connectionfailed, error);
                if (!ApplyParameters(posSetParameters, out error))
                    return Fail(Resource.IncorrectParametersPassed, error);
                if (!SendPosAction(posApiAction, out error))
                    return Fail(Resource.SendingActionToPOSfailed, error);
                if (!ProcessResponse(viewManager, out result, out error))
                    return Fail(Resource.ProcessingResponseFailed, error);

                _log.DebugInfo("Finished");
                return true;
            }
            catch (Exception e)
            {
                // Any exception, including a NullReferenceException from a null parameter
                // dictionary or null merchant settings, becomes a false return with the exception
                // message as the error.
                _log.DebugError($"Error: {e.Message}", e);
                error = e.Message;
                return false;
            }
            finally
            {
                // Runs on success, failure and exception alike, so the connection is closed before
                // Action returns; the return value of Closed is ignored.
                Closed();
            }
        }

        /// <summary>
        /// Logs the step label with the step's error and returns false so Action can return it
        /// directly; it never changes the error text.
        /// </summary>
        private bool Fail(string message, string error)
        {
            _log.DebugError($"{message}: {error}");
            return false;
        }

        private bool EnsureConnection(MerchantSettings merchantSettings, out string error)
        {
            _log.DebugInfo("Start");
            error = string.Empty;

            if (_posApi == null)
            {
                error = Resource.UnableToOpenAConnection;
                _log.DebugError("Finished : PosApi is null");
                return false;
            }

            // Ethernet mode uses the setting as given; otherwise "COM" is prefixed, so a setting
            // of 3 opens COM3.
            string terminalName = merchantSettings.UseEthernetConnection ? merchantSettings.IpOrCOMConnection : _comText + merchantSettings.IpOrCOMConnection;

            if (!_posApi.posOpen(terminalName, _logPathName))
            {
                error = $"{Resource.UnableToOpenConnection} {terminalName}.";
                _log.DebugInfo($"Finished : Can't open {terminalName}.");
                return false;
            }

            _log.DebugInfo("Finished result is true");
            return true;
        }

        private bool ApplyParameters(Dictionary<string, string> posSetParameters, out string error)
        {
            // Parameters are sent in dictionary enumeration order and the loop stops at the first
            // rejected one, leaving later ones unsent; an empty dictionary succeeds with an empty
            // error.
            foreach (var item in posSetParameters)
            {
                _log.DebugInfo($"PosSet is: param is:{item.Key}, item.Value is {item.Value}");
                if (!PosSet(item.Key, item.Value, out error))
                {
                    _log.DebugError("PosSet is ERROR:");
                    return false;
                }
            }
            error = string.Empty;
            return true;
        }

        private bool SendPosAction(PosApi.Action posApiAction, out string error)
        {
            if (!_posApi.posSend(posApiAction))
            {
                _log.DebugError("Can't send a request to POS.");
                error = Resource.CantSendARequestToPOS;
                return false;
            }
            error = string.Empty;
            return true;
        }

        private bool ProcessResponse(IViewManager viewManager, out Result result, out string error)
        {
            if (!Response(viewManager, out result, out error))
            {
                _log.DebugError("Response is ERROR:", error);
                return false;
            }

            // Guards against a parse that succeeds but yields no object, turning it into a
            // no-response error.
            if (result == null)
            {
                _log.DebugError("Response parameters is ERROR:");
                error = Resource.NoResponseFromTheTerminal;
                return false;
            }
            error = string.Empty;
            return true;
        }

        /// <summary>
        /// Выполняет устанавка параметров платежки без выполнения
        /// какого либо действия.
        /// </summary>
        /// <param name="param">Параметр.</param>
        /// <param name="value">Значения параметров.</param>
        /// <returns>True - если нет ошибок выполнения.
        ///          False - если есть ошибки.</returns>
        private bool PosSet(string param, string value, out string error)
        {
            _log.DebugInfo("Start");
            error = string.Empty;
            bool result = true;
            // Empty names or values are only logged as a warning; they are still sent, and posSet
            // decides whether they are accepted.
            if (string.IsNullOrEmpty(param) || string.IsNullOrEmpty(value))
            {
                _log.DebugWarn("string.IsNullOrEmpty(param) || string.IsNullOrEmpty(value)");
            }
            if (!_posApi.posSet(param, value))
            {
                error = Resource.CantSendARequestToPOS;
                _log.DebugError("PosApi.posSet is ERROR:");
                result = false;
            }
            _log.DebugInfo("Finished result is", result);
            return result;
        }

        /// <summary>
        /// Метод для обработки response
        /// </summary>
        /// <param name="result">Класс Result</param>
        /// <param name="error">response ECHO 3 верифона</param>
        /// <returns>True - если скоманда обработана без ошибок.
        ///</returns>
        private bool Response(IViewManager viewManager, out Result result, out string error)
        {
            _log.DebugInfo("Start");
            result = null;
            PosApi.Response response;
            do
            {
                // Each receive waits up to the configured TimeOut, and polling continues while the
                // code is resError, resNotOK or resNeedNavigation.
                response = _posApi.posReceive(_settingsProvider.TimeOut);
                // Codes above resTimeOut other than resError carry data, so all terminal fields
                // are read, turned into JSON and parsed before the code itself is judged.
                if (response > PosApi.Response.resTimeOut && response != PosApi.Response.resError)
                {
                    _log.DebugInfo("response is", response);
                    var resultJson = _posApi.posGetAll().ConvertToJsonString();
                    _log.DebugInfo("resultJson is", resultJson);
                    if (!resultJson.TryParseJson(out result, out error))
                    {
                        return false;
                    }
                    else
                    {
                        // resOK is reported to the caller as a cancelled operation, while
                        // resNeedMessage is the only code that makes this method return true.
                        if (response == PosApi.Response.resOK)
                        {
                            error = Resource.OperationWasCanceled;
                            return false;
                        }
                        else if (response == PosApi.Response.resNeedMessage)
                        {
                            return true;
                        }
                        else
                        {
                            // Intermediate resNotOK replies with a message body are shown on the
                            // progress bar; a null viewManager just skips the display.
                            if (!string.IsNullOrEmpty(result.MsgBody) && response == PosApi.Response.resNotOK && viewManager != null)
                            {
                                viewManager.ChangeProgressBarMessage(result.MsgBody);
                            }
                            // In a do-while, continue jumps to the loop condition, so resNotOK and
                            // resNeedNavigation poll again, while any other data code leaves the
                            // loop and ends with IDENTIFIER_ERROR.
                            continue;
                        }
                    }
                }
                else if (response == PosApi.Response.resTimeOut)
                {
                    // A timeout ends polling at once with the zero-response error instead of
                    // retrying.
                    _log.DebugError(" Zero response code!");
                    error = $"ERROR: {Resource.ZeroResponseCode}!";
                    return false;
                }
            }
            while (response == PosApi.Response.resError || response == PosApi.Response.resNotOK || response == PosApi.Response.resNeedNavigation);
            // Reached when the loop ends on a code that none of the branches above returned for.
            error = Resource.IDENTIFIER_ERROR;
            _log.DebugInfo("Finished");
            return false;
        }
        #endregion

        #region IDisposable Implementation

        public void Dispose()
        {
            // Closes the terminal connection again; Action already closes it in its finally block
            // after every call.
            _posApi?.posClose();
        }

        #endregion

        #region VerifoneAPI Private Methods

        /// <summary>
        /// Prefix for serial port names, used by EnsureConnection when the Ethernet setting is off.
        /// </summary>
        private readonly string _comText = "COM";
        /// <summary>
        /// Закрывает соединение
        /// </summary>
        /// <returns>True - если соединения закрылось без ошибок.</returns>
        private bool Closed()
        {
            _log.DebugInfo("Start");
            // A null PosApi yields false instead of throwing.
            var result = _posApi?.posClose() ?? false;
            _log.DebugInfo("Finished result is", result);
            return result;
        }

        private static string GetPathSaveLogFromTerminal()
        {
            // The relative part climbs two levels and enters Logs, and GetFullPath resolves the
            // ".." parts: a configs directory A\B\C yields
            // A\Logs\VerifonePaymentPluginLogTerminal.txt.
            var dataBasePathDirectory = PluginContext.Integration.GetConfigsDirectoryPath();
            var logsPathRelative = Path.Combine(_relativePathToCashServerLogs);
            return Path.GetFullPath(Path.Combine(dataBasePathDirectory, logsPathRelative));
        }
        #endregion
    }
}
