/*
 * Reads connection and merchant settings from Settings.Default and turns them into the merchant
 * list used by validation, payments and document copies. In single-terminal mode the list has one
 * entry named by the fixed DefaultCashRegisterName. That entry takes the IP address or the COM
 * port, depending on UseEthernetConnection. In multi-terminal mode, MerchantSettings.Create turns
 * each MerchantIds string into an entry. The list is built once and then cached for the life of
 * the instance.
 */
using Brarovo.Front.Api.Exceptions;
using Brarovo.Front.Api.VerifonePaymentPlugin.Extensions;
using Brarovo.Front.Api.VerifonePaymentPlugin.Interfaces;
using Brarovo.Front.Api.VerifonePaymentPlugin.Models;
using Brarovo.Front.Api.VerifonePaymentPlugin.Properties;
using Brarovo.Front.Api.VerifonePaymentPlugin.Resources;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Brarovo.Front.Api.VerifonePaymentPlugin.Service.Project
{
    internal class SettingsProvider : ISettingsProvider
    {
        /// <summary>
        /// Stays null until the first successful GetMerchantSettings call. After that it is
        /// returned as is, so later changes to the settings are not picked up.
        /// </summary>
        private IEnumerable<MerchantSettings> _cachedMerchantsSettings;

        public string DefaultCashRegisterName => "DefaultCashRegisterName";
        public bool UseEthernetConnection => Settings.Default.UseEthernetConnection;
        public bool PrinterReceipt => Settings.Default.PrinterReceipt;
        public int TimeOut => Settings.Default.TimeoutMinutes.ConvertToMilliSeconds();
        public bool UsePosMacKey => Settings.Default.UsePOS_MAC_KEY;
        public string MerchantId => Settings.Default.MerchantId;
        public string PosMacKey => Settings.Default.POS_MAC_KEY;
        public string IPAddress => Settings.Default.IPAddress;
        public string COM => Settings.Default.COM;
        public bool UseMultiTerminalMerchantId => Settings.Default.UseMultiTerminalMerchantId;

        public IEnumerable<MerchantSettings> GetMerchantSettings()
        {
            if (_cachedMerchantsSettings != null)
            {
                return _cachedMerchantsSettings;
            }

            try
            {
                this._cachedMerchantsSettings = !this.UseMultiTerminalMerchantId ? new[]
                {
                    MerchantSettings.Create(this.DefaultCashRegisterName, this.MerchantId, this.UseEthernetConnection, this.UseEthernetConnection ? this.IPAddress : this.COM)
                } : Settings.Default.MerchantIds.Cast<string>().Select(MerchantSettings.Create).ToArray();
                return _cachedMerchantsSettings;
            }
            catch(Exception ex)
            {
                // Logs the underlying exception, then throws a PluginSettingsException with a
                // localized message instead. Callers therefore see one settings error type, and
                // the cache stays null.
                PluginContext.Log.DebugError(ex);
                throw new PluginSettingsException(Resource.MerchantSettingsCouldNotBeCreated);
            }
        }
    }
}
