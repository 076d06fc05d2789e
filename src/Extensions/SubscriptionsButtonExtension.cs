/*
 * Registers the plugin's six menu buttons with the operation service and pushes each returned
 * registration onto the caller's stack, so they can be disposed later. Each button handler passes
 * the view manager and receipt printer it receives to the matching IAddButtonToPluginsMenu method.
 */
using System;
using System.Collections.Generic;
using Brarovo.Front.Api.VerifonePaymentPlugin.Interfaces;
using Brarovo.Front.Api.VerifonePaymentPlugin.Resources;

namespace Brarovo.Front.Api.VerifonePaymentPlugin.Extensions
{
    internal static class SubscriptionsButtonExtension
    {
        internal static void AddButtonSubscriptions(this Stack<IDisposable> disposables, IPluginContextWrapper pluginContextWrapper, IAddButtonToPluginsMenu addButtonToPluginsMenu)
        {

            // Each handler receives a pair: Item1 goes on as the view manager and Item2 as the
            // receipt printer. Because a stack is used, popping disposes the last registered
            // button first. If one registration throws, the ones already pushed stay in the stack.
            disposables.Push(pluginContextWrapper.OperationService.AddButtonToPluginsMenu(
                Resource.CopyReceiptByNumber, 
                x => addButtonToPluginsMenu.AddButtonCopyReceiptByNumber(x.Item1, x.Item2)
            ));

            disposables.Push(pluginContextWrapper.OperationService.AddButtonToPluginsMenu(
                Resource.ReportByCardType,
                x => addButtonToPluginsMenu.AddButtonReportByCardType(x.Item1, x.Item2)
            ));

            disposables.Push(pluginContextWrapper.OperationService.AddButtonToPluginsMenu(
                Resource.ReportByReceipts,
                x => addButtonToPluginsMenu.AddButtonReportByReceipts(x.Item1, x.Item2)
            ));

            disposables.Push(pluginContextWrapper.OperationService.AddButtonToPluginsMenu(
                Resource.ReportCloseDay,
                x => addButtonToPluginsMenu.AddButtonReportCloseDay(x.Item1, x.Item2)
            ));
            disposables.Push(pluginContextWrapper.OperationService.AddButtonToPluginsMenu(
                Resource.SummaryReport,
                x => addButtonToPluginsMenu.AddButtonSummaryReport(x.Item1, x.Item2)
            ));

            disposables.Push(pluginContextWrapper.OperationService.AddButtonToPluginsMenu(
                Resource.CopyCloseDay,
                x => addButtonToPluginsMenu.AddButtonCopyCloseDay(x.Item1, x.Item2)
            ));
        }
    }
}
