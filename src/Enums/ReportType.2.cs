/*
 * Numbers the three terminal report kinds; values start at 1, so zero matches none.
 */
namespace Brarovo.Front.Api.VerifonePaymentPlugin.Enums
{
    internal enum ReportType
    {
        SummaryReport = 1,
        ReportByCardType = 2,
        ReportByReceipts = 3
    }
}
