/*
 * Requests terminal reports and runs each one against every configured merchant. Three reports
 * cover the current day (summary, by card type and by receipts), and one is the previous day's
 * close report. The current-day methods pass a report-type code through Report. Every path ends in
 * DoAction, which copies the shared parameters per merchant, adds that merchant's id and calls
 * IVerifoneAPI without a view manager. An exception from a merchant's call is caught and turned
 * into a failed outcome instead of propagating.
 */
using System;
using System.Collections.Generic;
using CardPay;
using Brarovo.Front.Api.VerifonePaymentPlugin.Enums;
using Brarovo.Front.Api.VerifonePaymentPlugin.Extensions;
using Brarovo.Front.Api.VerifonePaymentPlugin.Interfaces;
using Brarovo.Front.Api.VerifonePaymentPlugin.Models;
using Action = CardPay.PosApi.Action;

namespace Brarovo.Front.Api.VerifonePaymentPlugin.Service.Project.PosnetAPI
{
    internal class ReportManager : IReportManager
    {
        private readonly ISettingsProvider _settingsProvider;
        private readonly IVerifoneAPI _baseAPI;
        private readonly ILog _log;

        public ReportManager(IVerifoneAPI verifoneAPI, IPluginContextWrapper pluginContext, ISettingsProvider settingsProvider)
        {
            _settingsProvider = settingsProvider;
            _baseAPI = verifoneAPI;
            _log = pluginContext.Log;
        }

        public bool SummaryReport(out Result result, out string error)
            => Report(ReportType.SummaryReport, out result, out error);

        public bool ReportByCardType(out Result result, out string error)
            => Report(ReportType.ReportByCardType, out result, out error);

        public bool ReportByReceipts(out Result result, out string error)
            => Report(ReportType.ReportByReceipts, out result, out error);

        public bool ReportCloseDay(out Result result, out string error)
        {
            _log.StartMethod();
            var posSetParameters = new Dictionary<string, string>();
            // The previous-day report sends no report type, only the merchant id that DoAction
            // adds.
            DoAction(out result, out error, posSetParameters, Action.ACT_REP_PREV_DAY, out var resultReport);
            _log.FinishMethod();
            return resultReport;
        }

        private bool Report(ReportType reportType, out Result result, out string error)
        {
            _log.StartMethod();
            var posSetParameters = new Dictionary<string, string>();
            // The enum is sent as its integer text, so the request depends on ReportType's numeric
            // values; changing those values changes what the terminal receives.
            posSetParameters.Add(PosApi.POS_REPORT, $"{(int)reportType}");
            DoAction(out result, out error, posSetParameters, Action.ACT_REP_CURR_DAY, out var resultReport);
            _log.FinishMethod();
            return resultReport;
        }
        
        private void DoAction(out Result result, out string error, Dictionary<string, string> posSetParameters, Action action, out bool resultReport)
        {
            _log.StartMethod();
            resultReport = false;
            error = string.Empty;
            result = null;
            var failed = false;
            foreach (var merchantSettings in _settingsProvider.GetMerchantSettings())
            {
                try
                {
                    // A fresh dictionary per merchant keeps each merchant id out of the shared
                    // posSetParameters. Without it, the second merchant's Add of POS_MERCHANT_ID
                    // would throw on a duplicate key.
                    var parameters = new Dictionary<string, string>();
                    parameters.AddRange(posSetParameters);
                    parameters.Add(PosApi.POS_MERCHANT_ID, merchantSettings.MerchantId);
                    // Null is passed as the view manager, so no dialog is supplied for these
                    // reports.
                    var merchantReport = _baseAPI.Action(parameters, merchantSettings, action, null, out var merchantResult, out var merchantError);
                    // Only the first failure sets the returned outcome: later merchants still run
                    // and are logged but change nothing. If all merchants succeed, the last one's
                    // outcome is returned.
                    if (!failed)
                    {
                        resultReport = merchantReport;
                        result = merchantResult;
                        error = merchantError;
                        failed = !merchantReport;
                    }
                    _log.DebugInfo("resultReport is:", merchantReport);
                }
                catch (Exception e)
                {
                    _log.DebugError(e);
                    // An exception counts as the failure only if none came before; its message
                    // becomes the error and result is cleared. Example: a merchant that throws
                    // followed by one that succeeds gives false with the exception message.
                    if (!failed)
                    {
                        resultReport = false;
                        result = null;
                        error = e.Message;
                        failed = true;
                    }
                }
            }

            _log.FinishMethod();
        }
    }
}
