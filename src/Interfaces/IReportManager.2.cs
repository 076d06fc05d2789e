/*
 * Requests terminal reports, each returning success with a result or an error text; the first
 * three correspond to the ReportType values.
 */
namespace Brarovo.Front.Api.VerifonePaymentPlugin.Interfaces
{
    internal interface IReportManager
    {
        bool SummaryReport(out Models.Result result, out string error);
        bool ReportByCardType(out Models.Result result, out string error);
        bool ReportByReceipts(out Models.Result result, out string error);
        bool ReportCloseDay(out Models.Result result, out string error);
    }
}
