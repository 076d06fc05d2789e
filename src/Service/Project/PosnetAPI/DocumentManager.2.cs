/*
 * Runs terminal document operations by building a parameter dictionary and sending one action to
 * every configured merchant through IVerifoneAPI. The operations are copying the close-of-day
 * document and copying a receipt whose number the user enters. Both public methods go through
 * DoAction, which calls the merchants in order. It returns the outcome of the first merchant that
 * fails, or of the last merchant if all succeed. The view manager is passed on to each API call,
 * and the receipt copy first uses it to ask the user for a number.
 */
using System.Collections.Generic;
using CardPay;
using Brarovo.Front.Api.VerifonePaymentPlugin.Extensions;
using Brarovo.Front.Api.VerifonePaymentPlugin.Interfaces;
using Brarovo.Front.Api.VerifonePaymentPlugin.Models;
using Resource = Brarovo.Front.Api.VerifonePaymentPlugin.Resources.Resource;
using Action = CardPay.PosApi.Action;

namespace Brarovo.Front.Api.VerifonePaymentPlugin.Service.Project.PosnetAPI
{
    internal class DocumentManager : IDocumentManager
    {
        private readonly ISettingsProvider _settingsProvider;
        private readonly IVerifoneAPI _baseAPI;
        private readonly ILog _log;

        public DocumentManager(IVerifoneAPI verifoneAPI, IPluginContextWrapper pluginContext, ISettingsProvider settingsProvider)
        {
            _settingsProvider = settingsProvider;
            _baseAPI = verifoneAPI;
            _log = pluginContext.Log;
        }

        public bool CopyCloseDay(Brarovo.Front.Api.UI.IViewManager viewManager, out Result result, out string error)
        {
            _log.DebugInfo("Start");
            var posSetParameters = new Dictionary<string, string>();
            // No extra parameters are sent; each call still receives that merchant's settings.
            DoAction(viewManager, Action.ACT_COPY_CLOSE_DAY, out result, out error, posSetParameters, out bool resultReport);
            _log.FinishMethod();
            return resultReport;
        }

        public bool CopyReceiptByNumber(Brarovo.Front.Api.UI.IViewManager viewManager, out Result result, out string error)
        {
            _log.DebugInfo("Start");
            var dialogResult = (Brarovo.Front.Api.Data.View.NumberInputDialogResult)viewManager.ShowInputDialog(Resource.EnterReceiptNumber, Brarovo.Front.Api.Data.View.InputDialogTypes.Number);
            // result is an out parameter, so it must be assigned before the early return below;
            // error is set on that path.
            result = null;
            
            // A null dialog result means the user dismissed the input dialog; nothing is sent to
            // the terminal in that case.
            if (dialogResult == null)
            {
                _log.DebugInfo("The operation was canceled:: numberInputDialogResult is null");
                error = Resource.OperationWasCanceled;
                return false;
            }

            var posSetParameters = new Dictionary<string, string>();
            posSetParameters.Add(PosApi.POS_TRANS_RECEIPT, dialogResult.Number.ToString());
            // The MAC key parameter is present only when the setting enables it.
            if (_settingsProvider.UsePosMacKey)
            {
                posSetParameters.Add(PosApi.POS_MAC_KEY, _settingsProvider.PosMacKey);
            }

            DoAction(viewManager, Action.ACT_COPY_CLOSE_DAY, out result, out error, posSetParameters, out bool resultReport);
            _log.DebugInfo("Finished resultReport is", resultReport);
            return resultReport;
        }

        /// <summary>
        /// Every merchant is called even after a failure; the failed flag only freezes which
        /// outcome is returned. Example: three merchants returning true, false, true give
        /// resultReport false with the second merchant's result and error. With no merchants
        /// configured, the method returns false, a null result and an empty error.
        /// </summary>
        private void DoAction(Brarovo.Front.Api.UI.IViewManager viewManager, Action action, out Result result, out string error,
            Dictionary<string, string> posSetParameters, out bool resultReport)
        {
            resultReport = false;
            result = null;
            error = string.Empty;
            var failed = false;
            foreach (var merchantSettings in _settingsProvider.GetMerchantSettings())
            {
                var merchantReport = _baseAPI.Action(posSetParameters, merchantSettings, action, viewManager, out var merchantResult, out var merchantError);
                if (!failed)
                {
                    resultReport = merchantReport;
                    result = merchantResult;
                    error = merchantError;
                    failed = !merchantReport;
                }
                _log.DebugInfo("Finished resultReport is", merchantReport);
            }
        }
    }
}
