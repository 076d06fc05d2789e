using Brarovo.Front.Api.UI;
using Brarovo.Front.Api.VerifonePaymentPlugin.Extensions;
using Brarovo.Front.Api.VerifonePaymentPlugin.Interfaces;
using Brarovo.Front.Api.VerifonePaymentPlugin.Models;

namespace Brarovo.Front.Api.VerifonePaymentPlugin.Service.Project
{
    internal class AddButtonToPluginsMenu : IAddButtonToPluginsMenu
    {
        private readonly IDocumentManager _documentManager;

        private readonly IReportManager _reportManager;

        delegate bool DocumentOperation(out Result result, out string error);
        delegate bool DocumentOperationWithView(IViewManager viewManager, out Result result, out string error);

        private readonly ILog _log;

        public AddButtonToPluginsMenu(
            IDocumentManager documentManager,
            IReportManager reportManager,
            IPluginContextWrapper pluginContext)
        {
            _documentManager = documentManager;
            _reportManager = reportManager;
            _log = pluginContext.Log;
        }

        public void AddButtonCopyReceiptByNumber(IViewManager viewManager, IReceiptPrinter receiptPrinter)
        {
            Execute(viewManager, _documentManager.CopyReceiptByNumber);
        }

        public void AddButtonCopyCloseDay(IViewManager viewManager, IReceiptPrinter receiptPrinter)
        {
            Execute(viewManager, _documentManager.CopyCloseDay);
        }

        public void AddButtonReportCloseDay(IViewManager viewManager, IReceiptPrinter receiptPrinter)
        {
            Execute(viewManager, _reportManager.ReportCloseDay);
        }

        public void AddButtonReportByCardType(IViewManager viewManager, IReceiptPrinter receiptPrinter)
        {
            Execute(viewManager, _reportManager.ReportByCardType);
        }
        
        public void AddButtonReportByReceipts(IViewManager viewManager, IReceiptPrinter receiptPrinter)
        {
            Execute(viewManager, _reportManager.ReportByReceipts);
        }
        
        public void AddButtonSummaryReport(IViewManager viewManager, IReceiptPrinter receiptPrinter)
        {
            Execute(viewManager, _reportManager.SummaryReport);
        }

        private void Execute(IViewManager viewManager, DocumentOperation operation)
        {
            PluginLog.DebugInfo(_log, "Start:: Method.Name is :" + operation.Method.Name);
            if (!operation(out var result, out string resultErrorMessage))
            {
                viewManager.ShowErrorPopup(resultErrorMessage);
            }
            PluginLog.DebugInfo(_log, "Finished");
        }

        private void Execute(IViewManager viewManager, DocumentOperationWithView operation)
        {
            PluginLog.DebugInfo(_log, "Start:: Method.Name is :" + operation.Method.Name);
            if (!operation(viewManager, out var result, out string resultErrorMessage))
            {
                viewManager.ShowErrorPopup(resultErrorMessage);
            }
            PluginLog.DebugInfo(_log, "Finished");
        }
    }
}
