/*
 * Drives one terminal exchange per call: Action opens the serial or network connection for a
 * merchant, sets each parameter, sends the action, then polls the terminal's replies until a final
 * one arrives. The connection is always closed at the end. Every step reports failure through a
 * false return and an error text, and Action stops at the first failing step. The terminal log
 * path is resolved once in the constructor, as a Logs folder relative to the configuration
 * directory, and passed to every open.
 */
using System;
using System.Collections.Generic;
using System.IO;
using CardPay;
using Brarovo.Front.Api.VerifonePaymentPlugin.Extensions;
using Brarovo.Front.Api.VerifonePaymentPlugin.Interfaces;
using Brarovo.Front.Api.VerifonePaymentPlugin.Models;
using Brarovo.Front.Api.VerifonePaymentPlugin.Resources;
using Brarovo.Front.Api.UI;

namespace Brarovo.Front.Api.VerifonePaymentPlugin.Service.Project.PosnetAPI
{
    /// <inheritdoc />
    /// <summary>
    /// Class for working with Posnet API
    /// </summary>
    internal sealed class VerifoneAPI : IDisposable, IVerifoneAPI
    {
        #region Fields

        private readonly ISettingsProvider _settingsProvider;
        private readonly string _logPathName;
    
        /// <summary>
        /// Joined by Path.Combine into a relative path; with a configuration directory of
        /// C:\App\Data\Config, GetFullPath collapses both ".." segments and yields
        /// C:\App\Logs\VerifonePaymentPluginLogTerminal.txt. The constants it uses are compile-time
        /// values, so declaring them below this field is fine.
        /// </summary>
        private static readonly string[] _relativePathToCashServerLogs = 
        {
            _upOneLevel, 
            _upOneLevel,
            _folderName, 
            "VerifonePaymentPlugin" + _nameLogTxt
        };
        private const string _nameLogTxt = "LogTerminal.txt";
        private readonly ILog _log;

        #region Paths
        private const string _upOneLevel = "..";
        private const string _folderName = "Logs";
        #endregion

        private readonly PosApi _posApi;

        /// <summary>
        /// Prefixed to a port number when the merchant uses a serial connection.
        /// </summary>
        private const string _comText = "COM";
        #endregion

        #region Constructor
        public VerifoneAPI(PosApi posApi, ISettingsProvider settingsProvider, IPluginContextWrapper pluginContext)
        {
            _settingsProvider = settingsProvider;

            // Calls into the static plugin integration, so the plugin context must be available
            // when this object is built.
            _logPathName = GetPathSaveLogFromTerminal();
            _log = pluginContext.Log;

            _posApi = posApi;
        }
        #endregion
        /// <inheritdoc />
        public bool Action(Dictionary<string, string> posSetParameters, MerchantSettings merchantSettings, PosApi.Action posApiAction, IViewManager viewManager, out Result result, out string error)
        {
            _log.DebugInfo("Start");

            result = null;

            try
            {
                // Steps run in the order open, set, send and receive. Each failing step has
                // already filled error, and Fail only logs the step's message with it and returns
                // false.
                if (!EnsureConnection(merchantSettings, out error))
                {
                    return Fail(Resource.Connectionfailed, error);
                }
                
                if (!ApplyParameters(posSetParameters, out error))
                {
                    return Fail(Resource.IncorrectParametersPassed, error);
                }

                if (!SendPosAction(posApiAction, out error))
                {
                    return Fail(Resource.SendingActionToPOSfailed, error);
                }

                if(!ProcessResponse(viewManager, out result, out error))
                    return Fail(Resource.ProcessingResponseFailed, error);
                
                _log.DebugInfo("Finished");
                return true;
            }
            catch (Exception e)
            {
                // Anything thrown in a step, including by the terminal library, becomes a false
                // return with the exception message as error.
                _log.DebugError($"Error: {e.Message}", e);
                error = e.Message;
                return false;
            }
            finally
            {
                // Runs after success, failure and exceptions alike, so each Action leaves the
                // connection closed and the next call opens it again.
                Closed();
            }
        }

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

            // For Ethernet the setting is used as it is; otherwise it is taken as a port number,
            // so a setting of 3 opens COM3.
            var connectionName = merchantSettings.UseEthernetConnection
                                     ? merchantSettings.IpOrCOMConnection
                                     : _comText + merchantSettings.IpOrCOMConnection;

            if (!_posApi.posOpen(connectionName, _logPathName))
            {
                error = $"{Resource.UnableToOpenConnection} {connectionName}.";
                _log.DebugInfo($"Finished : Can't open {connectionName}.");
                return false;
            }

            _log.DebugInfo("Finished result is true");
            return true;
        }
        
        private bool ApplyParameters(Dictionary<string, string> posSetParameters, out string error)
        {
            // Parameters are sent one by one in dictionary order, and the first rejected one stops
            // the rest from being sent.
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

            // Treats a successful reply that still produced no parsed result as no response from
            // the terminal.
            if (result == null)
            {
                _log.DebugError("Response parameters is ERROR:");
                error = Resource.NoResponseFromTheTerminal;
                return false;
            }

            error = string.Empty;
            return true;
        }

        #region Private methods

        private bool PosSet(string param, string value, out string error)
        {
            _log.DebugInfo("Start");

            error = string.Empty;

            var result = true;

            // Empty names or values are only logged as a warning and are still passed to the
            // terminal, which decides whether to reject them.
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

        private bool Response(IViewManager viewManager, out Result result, out string error)
        {
            _log.DebugInfo("Start");

            result = null;

            // Polls until a final reply arrives. NO, SIGNATURE and PROGRESS keep the loop waiting,
            // each wait bounded by the configured timeout, while any other code ends it.
            while (true)
            {
                var response = _posApi.posReceive(_settingsProvider.TimeOut);

                // Every positive reply other than NO carries fields. They are read all at once,
                // converted to JSON and parsed into result before the code is checked.
                if (response > 0 && response != PosApi.Response.NO)
                {
                    _log.DebugInfo("response is", response);

                    var resultJson = _posApi.posGetAll().ConvertToJsonString();
                    _log.DebugInfo("resultJson is", resultJson);

                    if (!resultJson.TryParseJson(out result, out error))
                    {
                        return false;
                    }

                    // A cancel still returns the parsed result, so callers can read the terminal's
                    // fields while error says the operation was canceled.
                    if (response == PosApi.Response.CANCEL)
                    {
                        error = Resource.OperationWasCanceled;
                        return false;
                    }

                    if (response == PosApi.Response.OK)
                    {
                        return true;
                    }

                    // Only a SIGNATURE reply with a message updates the cashier's progress text.
                    // Reports pass no view manager, so they never update it.
                    if (!string.IsNullOrEmpty(result.MsgBody) && response == PosApi.Response.SIGNATURE && viewManager != null)
                    {
                        viewManager.ChangeProgressBarMessage(result.MsgBody);
                    }
                }
                else if (response == PosApi.Response.ERROR)
                {
                    // Reached only when the code is not positive or is NO; the ERROR code ends the
                    // exchange with the zero-response message.
                    _log.DebugError(" Zero response code!");
                    error = "ERROR: " + Resource.ZeroResponseCode + "!";
                    return false;
                }

                if (response != PosApi.Response.NO
                    && response != PosApi.Response.SIGNATURE
                    && response != PosApi.Response.PROGRESS)
                {
                    break;
                }
            }

            // Any final code that is not OK, CANCEL or ERROR ends up here and is reported as an
            // identifier error.
            error = Resource.IDENTIFIER_ERROR;
            _log.DebugInfo("Finished");
            return false;
        }
        #endregion

        #region Dispose
        public void Dispose()
        {
            // Closes any connection still open when the object is disposed.
            _posApi?.posClose();
        }
        /// <summary>
        /// Closed connection to plugin POS API
        /// </summary>
        /// <returns>Result of working method</returns>
        private bool Closed()
        {
            _log.DebugInfo("Start");
            var result = _posApi?.posClose() ?? false;
            _log.DebugInfo("Finished result is", result);

            return result;
        }
        #endregion

        /// <summary>
        /// The method of obtaining the name of the path for saving the terminal log 
        /// </summary>
        /// <returns>Return path with file terminal log name</returns>
        private static string GetPathSaveLogFromTerminal()
        {
            var cashServerMainDirPath = PluginContext.Integration.GetConfigsDirectoryPath();

            var relativePathToCashServerLogs = Path.Combine(_relativePathToCashServerLogs);

            return Path.GetFullPath(Path.Combine(cashServerMainDirPath, relativePathToCashServerLogs));
        }
    }
}
