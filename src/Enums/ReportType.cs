/*
 * Lists three report kinds numbered 1 to 3; they are not bit flags.
 */
namespace Brarovo.Front.Api.VerifonePaymentPlugin.Enums
{
    internal enum ReportType
    {
        SummaryReport = 0x1,
        ReportByCardType = 0x2,
        ReportByReceipts = 0x3
    }
}
