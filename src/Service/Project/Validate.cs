/*
 * Checks the connection, timeout and merchant settings, and reports the name of a failing setting
 * as text. IsValidConfig runs every check in turn, and each failure overwrites error, so only the
 * last failing check is reported.
 */
using Brarovo.Front.Api.VerifonePaymentPlugin.Extensions;
using Brarovo.Front.Api.VerifonePaymentPlugin.Interfaces;
using Brarovo.Front.Api.VerifonePaymentPlugin.Resources;
using System.Linq;

namespace Brarovo.Front.Api.VerifonePaymentPlugin.Service.Project
{
    internal class Validate : IValidate
    {
        private readonly IOperationService _operationService;
        private readonly ISettingsProvider _settingsProvider;
        private readonly ILog _log;

        public Validate(IPluginContextWrapper pluginContext, ISettingsProvider settings)
        {
            this._operationService = pluginContext.OperationService;
            this._settingsProvider = settings;
            this._log = pluginContext.Log;
        }

        public bool IsLicenseValid() => true;

        /// <summary>
        /// Returns true only when error stays empty. For example, with Ethernet on, an empty
        /// IPAddress and a TimeOut of 0, error is first set to "IPAddress" and then replaced by
        /// "TimeOut", and the method returns false.
        /// </summary>
        public bool IsValidConfig(out string error)
        {
            this._log.StartMethod();
            error = string.Empty;
            var isValidConfig = true;

            if (string.IsNullOrEmpty(_settingsProvider.UseEthernetConnection ? _settingsProvider.IPAddress : _settingsProvider.COM))
            {
                this._log.DebugError("connection IsNullOrEmpty");

                error = _settingsProvider.UseEthernetConnection ? "IPAddress" : "COM";
            }

            if (_settingsProvider.TimeOut == 0)
            {
                this._log.DebugError("TimeoutSecond is not 0");

                error = "TimeOut";
            }

            // GetMerchantSettings can throw PluginSettingsException. That exception leaves this
            // method instead of being turned into error text.
            if (_settingsProvider.UseMultiTerminalMerchantId &&
                _settingsProvider.GetMerchantSettings().Count() == 0)
            {
                this._log.DebugError("Unable to get merchant list, check configuration file.");

                error = Resource.UnableToGetMerchantList;
            }

            this._log.DebugInfo("Settings", this._settingsProvider);
            this._log.DebugInfo("merchantSettings", this._settingsProvider.GetMerchantSettings());

            if (!string.IsNullOrEmpty(error))
            {
                isValidConfig = false;
            }

            this._log.FinishMethod("result", isValidConfig);

            return isValidConfig;
        }
    }
}
