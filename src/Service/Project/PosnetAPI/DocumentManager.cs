/*
 * Sends two terminal document requests through IVerifoneAPI: a copy of the day-closing report and
 * a copy of a receipt by number. Both public methods build a parameter dictionary and pass it to
 * DoAction, which sends the same request to every configured merchant terminal in turn. Each
 * method returns a success flag and fills result and error through out parameters.
 */
using CardPay;
using Brarovo.Front.Api.Data.View;
using Brarovo.Front.Api.Exceptions;
using Brarovo.Front.Api.UI;
using Brarovo.Front.Api.VerifonePaymentPlugin.Extensions;
using Brarovo.Front.Api.VerifonePaymentPlugin.Interfaces;
using Brarovo.Front.Api.VerifonePaymentPlugin.Models;
using Brarovo.Front.Api.VerifonePaymentPlugin.Resources;
using System.Collections.Generic;
using static CardPay.PosApi;

namespace Brarovo.Front.Api.VerifonePaymentPlugin.Service.Project.PosnetAPI
{
    internal class DocumentManager : IDocumentManager
    {
        private readonly ISettingsProvider _settingsProvider;
        private readonly IVerifoneAPI _baseAPI;
        private readonly ILog _log;

        public DocumentManager(IVerifoneAPI verifoneAPI, IPluginContextWrapper pluginContext, ISettingsProvider settingsProvider)
        {
            this._settingsProvider = settingsProvider;
            this._baseAPI = verifoneAPI;
            this._log = pluginContext.Log;
        }

        public bool CopyCloseDay(IViewManager viewManager, out Result result, out string error)
        {
            this._log.DebugInfo("Start");

            var posSetParameters = new Dictionary<string, string>();

            // The day-closing copy sends an empty parameter set, with no MAC key.
            DoAction(viewManager, PosApi.Action.CopyCloseDay, out result, out error, posSetParameters, out bool resultReport);

            this._log.FinishMethod();

            return resultReport;
        }

        public bool CopyReceiptByNumber(IViewManager viewManager, out Result result, out string error)
        {
            this._log.DebugInfo("Start");

            // A null dialog result means the user closed the number prompt. The method then
            // returns false with a cancellation message and never contacts a terminal.
            NumberInputDialogResult numberInputDialogResult = (NumberInputDialogResult)viewManager.ShowInputDialog(Resource.EnterReceiptNumber, InputDialogTypes.Number,
                null, null, null);
            result = null;

            if (numberInputDialogResult == null)
            {
                this._log.DebugInfo("The operation was canceled:: numberInputDialogResult is null");

                error = Resource.OperationWasCanceled;

                return false;
            }
            var posSetParameters = new Dictionary<string, string>
            {
                { POS_TRANS_RECEIPT, numberInputDialogResult.Number.ToString() }
            };

            if (this._settingsProvider.UsePosMacKey)
            {
                posSetParameters.Add(POS_MAC_KEY, this._settingsProvider.PosMacKey);
            }

            DoAction(viewManager, PosApi.Action.CopyCloseDay, out result, out error, posSetParameters, out bool resultReport);

            this._log.DebugInfo("Finished resultReport is", resultReport);

            return resultReport;
        }

        /// <summary>
        /// Runs the action on every merchant from GetMerchantSettings. The caller sees the first
        /// failing terminal's outcome, or the last terminal's when all succeed. For example, with
        /// two terminals where either one fails, false is returned. With no merchants, it returns
        /// false with a null result and an empty error.
        /// </summary>
        private void DoAction(IViewManager viewManager, PosApi.Action action, out Result result, out string error,
            Dictionary<string, string> posSetParameters, out bool resultReport)
        {
            resultReport = false;
            result = null;
            error = string.Empty;
            var failed = false;

            foreach (var merchant in this._settingsProvider.GetMerchantSettings())
            {
                var merchantReport = this._baseAPI.Action(posSetParameters, merchant,
                   action, viewManager, out var merchantResult, out var merchantError);
                if (!failed)
                {
                    resultReport = merchantReport;
                    result = merchantResult;
                    error = merchantError;
                    failed = !merchantReport;
                }

                this._log.DebugInfo("Finished resultReport is", merchantReport);
            }
        }
    }
}
