/*
 * Asks the terminal for its shift, card-type, receipt and end-of-day reports. Each method returns
 * true with the terminal Result, or false with an error text.
 */
using Brarovo.Front.Api.VerifonePaymentPlugin.Models;

namespace Brarovo.Front.Api.VerifonePaymentPlugin.Interfaces
{
    /// <summary>
    /// Сводный отчет за смену
    /// Отчет по операциям с чеком
    /// Отчет по операциям с картой
    /// Отчет по закрытию дня
    /// </summary>
    internal interface IReportManager
    {
        bool SummaryReport(out Result result, out string error);
        bool ReportByCardType(out Result result, out string error);
        bool ReportByReceipts(out Result result, out string error);
        bool ReportCloseDay(out Result result, out string error);
    }
}
