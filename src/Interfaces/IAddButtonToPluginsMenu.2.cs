/*
 * Handlers for the six buttons registered in SubscriptionsButtonExtension, in the same order; each
 * receives the view manager and receipt printer from the click.
 */
using Brarovo.Front.Api.UI;

namespace Brarovo.Front.Api.VerifonePaymentPlugin.Interfaces
{
    internal interface IAddButtonToPluginsMenu
    {
        void AddButtonCopyReceiptByNumber(IViewManager viewManager, IReceiptPrinter receiptPrinter);
        void AddButtonReportByCardType(IViewManager viewManager, IReceiptPrinter receiptPrinter);
        void AddButtonReportByReceipts(IViewManager viewManager, IReceiptPrinter receiptPrinter);
        void AddButtonReportCloseDay(IViewManager viewManager, IReceiptPrinter receiptPrinter);
        void AddButtonSummaryReport(IViewManager viewManager, IReceiptPrinter receiptPrinter);
        void AddButtonCopyCloseDay(IViewManager viewManager, IReceiptPrinter receiptPrinter);
    }
}
