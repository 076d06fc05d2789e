/*
 * Checks the connection address, the timeout and, in multi-terminal mode, the merchant list,
 * recording a name or message in error when a check fails. Later checks overwrite earlier ones, so
 * error holds the last failure found. The result is false whenever error is non-empty.
 */
using System.Linq;
using Brarovo.Front.Api.VerifonePaymentPlugin.Extensions;
using Brarovo.Front.Api.VerifonePaymentPlugin.Interfaces;
using Resource = Brarovo.Front.Api.VerifonePaymentPlugin.Resources.Resource;

namespace Brarovo.Front.Api.VerifonePaymentPlugin.Service.Project
{
    internal class Validate : IValidate
    {
        private readonly IOperationService _operationService;
        private readonly ISettingsProvider _settingsProvider;
        private readonly ILog _log;

        public Validate(IPluginContextWrapper pluginContext, ISettingsProvider settings)
        {
            _operationService = pluginContext.OperationService;
            _settingsProvider = settings;
            _log = pluginContext.Log;
        }

        public bool IsLicenseValid() => true;

        public bool IsValidConfig(out string error)
        {
            _log.StartMethod();
            error = string.Empty;
            bool result = true;
            // The address checked depends on the connection type: the IP address over Ethernet,
            // the COM port otherwise.
            if (string.IsNullOrEmpty(_settingsProvider.UseEthernetConnection ? _settingsProvider.IPAddress : _settingsProvider.COM))
            {
                _log.DebugError("connection IsNullOrEmpty");
                error = _settingsProvider.UseEthernetConnection ? "IPAddress" : "COM";
            }

            // TimeOut is already in milliseconds, so only a zero setting fails this check.
            if (_settingsProvider.TimeOut == 0)
            {
                _log.DebugError("TimeoutSecond is not 0");
                error = "TimeOut";
            }
            // Calling GetMerchantSettings here also builds and caches the list. If building it
            // fails, the exception leaves this method instead of setting error.
            if (_settingsProvider.UseMultiTerminalMerchantId && _settingsProvider.GetMerchantSettings().Count() == 0)
            {
                _log.DebugError("Unable to get merchant list, check configuration file.");
                error = Resource.UnableToGetMerchantList;
            }

            _log.DebugInfo("Settings", _settingsProvider);
            _log.DebugInfo("merchantSettings", _settingsProvider.GetMerchantSettings());

            if (!string.IsNullOrEmpty(error)) result = false;

            _log.FinishMethod("result", result);
            return result;
        }
    }
}
