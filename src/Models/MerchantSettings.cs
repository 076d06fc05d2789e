/*
 * Holds one merchant terminal: the cash register it serves, its merchant id, how it is reached (an
 * IP address, or a COM port number) and the name shown when a register has several terminals.
 * SettingsProvider builds the single-terminal entry through the first Create method and turns each
 * MerchantIds string, a JSON object with the same names, into an entry through the second. Every
 * value is set once at construction and cannot change afterwards.
 */
using Newtonsoft.Json;
using Brarovo.Front.Api.Exceptions;
using Brarovo.Front.Api.VerifonePaymentPlugin.Extensions;
using Brarovo.Front.Api.VerifonePaymentPlugin.Resources;

namespace Brarovo.Front.Api.VerifonePaymentPlugin.Models
{
    internal class MerchantSettings
    {
        [JsonProperty("CashRegisterName")]
        internal string CashRegisterName { get; private set; }

        [JsonProperty("MerchantId")]
        internal string MerchantId { get; private set; }

        [JsonProperty("UseEthernetConnection")]
        internal bool UseEthernetConnection { get; private set; }

        [JsonProperty("IpOrCOMConnection")]
        internal string IpOrCOMConnection { get; private set; }

        [JsonProperty("TerminalName")]
        internal string TerminalName { get; private set; }

        [JsonConstructor]
        private MerchantSettings(string cashRegisterName,
                                 string merchantId,
                                 bool useEthernetConnection,
                                 string ipOrCOMConnection,
                                 string terminalName)
        {
            CashRegisterName = cashRegisterName;
            MerchantId = merchantId;
            UseEthernetConnection = useEthernetConnection;
            IpOrCOMConnection = ipOrCOMConnection;
            TerminalName = terminalName;
        }

        internal static MerchantSettings Create(string cashRegisterName, string merchantId, bool useEthernetConnection, string ipOrCom)
        {
            return new MerchantSettings(cashRegisterName, merchantId, useEthernetConnection, ipOrCom, null);
        }

        /// <summary>
        /// A blank or malformed entry throws PluginSettingsException wherever the list is read.
        /// </summary>
        internal static MerchantSettings Create(string merchantSettings)
        {
            if (!merchantSettings.TryParseJson(out MerchantSettings result, out string error))
            {
                PluginContext.Log.DebugError(error, merchantSettings);
                throw new PluginSettingsException(Resource.MerchantSettingsCouldNotBeCreated);
            }
            return result;
        }
    }
}
