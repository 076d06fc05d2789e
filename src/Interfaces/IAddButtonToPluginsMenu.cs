/*
 * Handles presses of the plugin's report and copy buttons. SubscriptionsButtonExtension wires each
 * button to exactly one method here and passes in the current view manager and receipt printer.
 */
using Brarovo.Front.Api.UI;
using Brarovo.Front.Api.VerifonePaymentPlugin;

namespace Brarovo.Front.Api.VerifonePaymentPlugin.Interfaces
{
    /// <summary>
    /// Обработчик кнопок для отчетов из просмотра заказа на кассе
    /// </summary>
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
