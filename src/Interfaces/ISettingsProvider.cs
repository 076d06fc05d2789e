/*
 * Gives read-only access to the terminal connection settings. These cover a wired connection by IP
 * address or a COM port, the timeout, the merchant identifier, an optional fixed MAC key, and
 * whether slips are printed.
 */
using System.Collections.Generic;
using Brarovo.Front.Api.VerifonePaymentPlugin.Models;

namespace Brarovo.Front.Api.VerifonePaymentPlugin.Interfaces
{
    /// <summary>
    /// Провайдер доступа к настройкам.
    /// </summary>
    internal interface ISettingsProvider
    {
        /// <summary>
        /// Имя кассового устройства по умолчанию
        /// </summary>
        string DefaultCashRegisterName { get; }

        /// <summary>
        /// Использовать эквайринговый эзирминал с проводным соединением
        /// </summary>
        bool UseEthernetConnection { get; }

        /// <summary>
        /// Печать чека
        /// </summary>
        bool PrinterReceipt { get; }

        /// <summary>
        /// Тайм-аут(сек)
        /// </summary>
        int TimeOut{ get; }

        /// <summary>
        /// Идентификатор торговой точки
        /// </summary>
        string MerchantId { get; }

        /// <summary>
        /// Использовать фиксированный ключ
        /// </summary>
        bool UsePosMacKey { get; }

        /// <summary>
        /// IP-адрес сервера
        /// </summary>
        string IPAddress { get;  }

        /// <summary>
        /// Ключ безопасности
        /// </summary>
        string PosMacKey { get; }

        /// <summary>
        /// Номер COM-порта
        /// </summary>
        string COM { get; }

        /// <summary>
        /// Разные значения MerchId для tcp/соединения
        /// </summary>
        bool UseMultiTerminalMerchantId { get; }

        /// <summary>
        /// Returns the per-merchant settings. IVerifoneAPI.Action takes one MerchantSettings value
        /// on each terminal call.
        /// </summary>
        IEnumerable<MerchantSettings> GetMerchantSettings();
    }
}
