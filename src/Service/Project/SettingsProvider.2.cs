/*
 * Exposes plugin settings read from Settings.Default and builds the list of merchant
 * configurations from them. GetMerchantSettings builds the list on first use and caches it in a
 * field, so later changes to the settings do not reach that list. The other properties read the
 * current setting on every access.
 */
using System;
using System.Linq;
using Brarovo.Front.Api.Exceptions;
using Brarovo.Front.Api.VerifonePaymentPlugin.Extensions;
using Brarovo.Front.Api.VerifonePaymentPlugin.Interfaces;
using Brarovo.Front.Api.VerifonePaymentPlugin.Models;
using Resource = Brarovo.Front.Api.VerifonePaymentPlugin.Resources.Resource;
using Settings = Brarovo.Front.Api.VerifonePaymentPlugin.Properties.Settings;

namespace Brarovo.Front.Api.VerifonePaymentPlugin.Service.Project
{
    internal class SettingsProvider : ISettingsProvider
    {
        /// <summary>
        /// A fixed name used as the single merchant's cash register name and matched against it
        /// when multi-terminal mode is off.
        /// </summary>
        public string DefaultCashRegisterName => "DefaultCashRegisterName";
        public bool UseEthernetConnection => Settings.Default.UseEthernetConnection;
        public bool PrinterReceipt => Settings.Default.PrinterReceipt;
        /// <summary>
        /// The configured timeout in minutes is converted to milliseconds by the extension.
        /// </summary>
        public int TimeOut => Settings.Default.TimeoutMinutes.ConvertToMilliSeconds();
        public bool UsePosMacKey => Settings.Default.UsePOS_MAC_KEY;
        public string MerchantId => Settings.Default.MerchantId;
        public string PosMacKey => Settings.Default.POS_MAC_KEY;
        public string IPAddress => Settings.Default.IPAddress;
        public string COM => Settings.Default.COM;
        public bool UseMultiTerminalMerchantId => Settings.Default.UseMultiTerminalMerchantId;

        /// <summary>
        /// Stays null until the first successful build; a failed build leaves it null, so the next
        /// call tries again.
        /// </summary>
        private System.Collections.Generic.IEnumerable<MerchantSettings> _cachedMerchantsSettings;

        public System.Collections.Generic.IEnumerable<MerchantSettings> GetMerchantSettings()
        {
            if (_cachedMerchantsSettings != null) return _cachedMerchantsSettings;

            try
            {
                // Single-terminal mode builds one merchant from the individual settings, with the
                // IP address as its address over Ethernet and the COM port otherwise.
                // Multi-terminal mode turns each string in MerchantIds into a merchant through
                // MerchantSettings.Create.
                _cachedMerchantsSettings = !UseMultiTerminalMerchantId
                    ? new[]
                    {
                        MerchantSettings.Create(DefaultCashRegisterName, MerchantId, UseEthernetConnection,
                            UseEthernetConnection ? IPAddress : COM)
                    }
                    : (Settings.Default.MerchantIds.Cast<string>().Select(MerchantSettings.Create).ToArray() ??
                       Array.Empty<MerchantSettings>());
            }
            catch (Exception e)
            {
                // The underlying exception is only logged; callers receive a
                // PluginSettingsException with a resource message instead.
                PluginLog.DebugError(PluginContext.Log, e, "GetMerchantSettings");
                throw new PluginSettingsException(Resource.MerchantSettingsCouldNotBeCreated);
            }

            return _cachedMerchantsSettings;
        }
    }
}
