/*
 * Registers six plugin-menu buttons with the host. When a button is clicked, the host passes a
 * view manager and a receipt printer, which are forwarded to the matching handler. The
 * registration handles go onto the caller's stack, so disposing them in pop order removes the
 * buttons in reverse of the order they were added.
 */
using System;
using System.Collections.Generic;
using Brarovo.Front.Api.VerifonePaymentPlugin.Interfaces;
using Brarovo.Front.Api.VerifonePaymentPlugin.Resources;

namespace Brarovo.Front.Api.VerifonePaymentPlugin.Extensions
{
    internal static class SubscriptionsButtonExtension
    {
        internal static void AddButtonSubscriptions(this Stack<IDisposable> disposables,
            IPluginContextWrapper pluginContextWrapper, IAddButtonToPluginsMenu addButtonToPluginsMenu)
        {
            // x is the pair the host passes on click; Item1 goes to the handler's view manager
            // parameter and Item2 to its receipt printer parameter.
            disposables.Push(pluginContextWrapper.OperationService.AddButtonToPluginsMenu(
                Resource.CopyReceiptByNumber,
                x => addButtonToPluginsMenu.AddButtonCopyReceiptByNumber(x.Item1, x.Item2)));
            disposables.Push(pluginContextWrapper.OperationService.AddButtonToPluginsMenu(
                Resource.ReportByCardType,
                x => addButtonToPluginsMenu.AddButtonReportByCardType(x.Item1, x.Item2)));
            disposables.Push(pluginContextWrapper.OperationService.AddButtonToPluginsMenu(
                Resource.ReportByReceipts,
                x => addButtonToPluginsMenu.AddButtonReportByReceipts(x.Item1, x.Item2)));
            disposables.Push(pluginContextWrapper.OperationService.AddButtonToPluginsMenu(
                Resource.ReportCloseDay,
                x => addButtonToPluginsMenu.AddButtonReportCloseDay(x.Item1, x.Item2)));
            disposables.Push(pluginContextWrapper.OperationService.AddButtonToPluginsMenu(
                Resource.SummaryReport,
                x => addButtonToPluginsMenu.AddButtonSummaryReport(x.Item1, x.Item2)));
            disposables.Push(pluginContextWrapper.OperationService.AddButtonToPluginsMenu(
                Resource.CopyCloseDay,
                x => addButtonToPluginsMenu.AddButtonCopyCloseDay(x.Item1, x.Item2)));
        }
    }
}
