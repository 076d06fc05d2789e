/*
 * Read-only plugin settings covering the terminal connection, receipt printing and merchant
 * identifiers. GetMerchantSettings yields MerchantSettings entries, which is the type the terminal
 * operation takes for each call.
 */
using System.Collections.Generic;
using Brarovo.Front.Api.VerifonePaymentPlugin.Models;

namespace Brarovo.Front.Api.VerifonePaymentPlugin.Interfaces
{
    internal interface ISettingsProvider
    {
        string DefaultCashRegisterName { get; }
        bool UseEthernetConnection { get; }
        bool PrinterReceipt { get; }
        int TimeOut { get; }
        string MerchantId { get; }
        bool UsePosMacKey { get; }
        string IPAddress { get; }
        string PosMacKey { get; }
        string COM { get; }
        bool UseMultiTerminalMerchantId { get; }
        IEnumerable<MerchantSettings> GetMerchantSettings();
    }
}
