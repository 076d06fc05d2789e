/*
 * Runs terminal reports once for every configured merchant. The three periodic report methods
 * share Report, which differs only in the report-type code it sends. ReportCloseDay sends a
 * different terminal action with no extra parameters. Both paths go through DoAction, which adds
 * each merchant's id and passes the request to the terminal API with no view manager, so no
 * prompts are shown to the cashier during reports.
 */
using System.Collections.Generic;
using CardPay;
using Brarovo.Front.Api.VerifonePaymentPlugin.Enums;
using Brarovo.Front.Api.VerifonePaymentPlugin.Extensions;
using Brarovo.Front.Api.VerifonePaymentPlugin.Interfaces;

namespace Brarovo.Front.Api.VerifonePaymentPlugin.Service.Project.PosnetAPI
{
    /// <inheritdoc />
    internal class ReportManager : IReportManager
    {
        #region Fields

        private readonly ISettingsProvider _settingsProvider;
        private readonly IVerifoneAPI _baseAPI;
        private readonly ILog _log;

        #endregion

        #region Ctor

        public ReportManager(IVerifoneAPI verifoneAPI, IPluginContextWrapper pluginContext, ISettingsProvider settingsProvider)
        {
            _settingsProvider = settingsProvider;
            _baseAPI = verifoneAPI;
            _log = pluginContext.Log;
        }
        #endregion

        #region Methods
        /// <inheritdoc />
        public bool SummaryReport(out Models.Result result, out string error)
        {
            return Report(ReportType.SummaryReport, out result, out error);
        }
        
        /// <inheritdoc />
        public bool ReportByCardType(out Models.Result result, out string error)
        {
            return Report(ReportType.ReportByCardType, out result, out error);
        }

        /// <inheritdoc />
        public bool ReportByReceipts(out Models.Result result, out string error)
        {
            return Report(ReportType.ReportByReceipts, out result, out error);
        }
        
        /// <inheritdoc />
        public bool ReportCloseDay(out Models.Result result, out string error)
        {
            _log.StartMethod();

            var posSetParameters = new Dictionary<string, string>();
            // The empty dictionary still gets the merchant id added in DoAction, so the terminal
            // receives only that parameter for this action.
            DoAction(out result, out error, posSetParameters, PosApi.Action.REPORT_OfYearAccumulate, out var resultReport);

            _log.FinishMethod();
            return resultReport;
        }

        private bool Report(ReportType reportType, out Models.Result result, out string error)
        {
            _log.StartMethod();

            // The enum is formatted with "D", so the terminal receives its numeric value as text,
            // not its name.
            var posSetParameters = new Dictionary<string, string>
            {
                [PosApi.POS_REPORT] = $"{reportType:D}"
            };

            DoAction(out result, out error, posSetParameters, PosApi.Action.REPORT_Periodical, out var resultReport);

            _log.FinishMethod();
            return resultReport;
        }

        private void DoAction(out Models.Result result, out string error, Dictionary<string, string> posSetParameters, PosApi.Action action, out bool resultReport)
        {
            _log.StartMethod();

            // If no merchants are configured, the loop never runs and the method returns false, an
            // empty error and a null result.
            resultReport = false;
            error = string.Empty;
            result = null;
            var failed = false;

            foreach (var merchantSettings in _settingsProvider.GetMerchantSettings())
            {
                try
                {
                    // A new dictionary per merchant keeps Add from meeting the merchant id left by
                    // the previous iteration, which would throw.
                    var nextPosMerchantParameters = new Dictionary<string, string>();
                    nextPosMerchantParameters.AddRange(posSetParameters);
                    nextPosMerchantParameters.Add(PosApi.POS_MERCHANT_ID, merchantSettings.MerchantId);

                    // The caller sees the first failing merchant's outcome, or the last one's when
                    // all succeed: a later success does not hide an earlier failure.
                    var merchantReport = _baseAPI.Action(nextPosMerchantParameters, merchantSettings, action, null, out var merchantResult, out var merchantError);
                    if (!failed)
                    {
                        resultReport = merchantReport;
                        result = merchantResult;
                        error = merchantError;
                        failed = !merchantReport;
                    }

                    _log.DebugInfo($"{nameof(resultReport)} is:", merchantReport);
                }
                catch (System.Exception e)
                {
                    // A failure for one merchant is logged and counts as that merchant's outcome,
                    // and the loop goes on with the next one.
                    _log.DebugError(e);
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

        #endregion
    }
}
