/*
 * Sends card payment and return requests to the terminal through IVerifoneAPI for a single
 * merchant chosen by point of sale. Pay and Return each build a parameter dictionary, resolve the
 * merchant with GetMerchant, and make one API call. The dictionary holds the amount in coins, a
 * fixed currency code and a merchant id, and for returns also the stored details of the original
 * payment. Both report success only when the call returns true and leaves error null or empty. A
 * missing merchant raises PaymentActionFailedException before anything is sent.
 */
using System;
using System.Linq;
using CardPay;
using Brarovo.Front.Api.Exceptions;
using Brarovo.Front.Api.VerifonePaymentPlugin.Extensions;
using Brarovo.Front.Api.VerifonePaymentPlugin.Interfaces;
using Brarovo.Front.Api.VerifonePaymentPlugin.Models;
using Brarovo.Front.Api.VerifonePaymentPlugin.Storages.Models;
using Action = CardPay.PosApi.Action;

namespace Brarovo.Front.Api.VerifonePaymentPlugin.Service.Project.PosnetAPI
{
    internal class PaymentManager : IPaymentManager
    {
        private readonly ISettingsProvider _settingsProvider;
        private readonly IVerifoneAPI _baseAPI;
        private readonly ILog _log;
        /// <summary>
        /// Fixed currency code sent with every payment and return request.
        /// </summary>
        private const string _currencyUA = "980";

        public PaymentManager(IVerifoneAPI verifoneAPI, ISettingsProvider settingsProvider, IPluginContextWrapper pluginContext)
        {
            _settingsProvider = settingsProvider;
            _baseAPI = verifoneAPI;
            _log = pluginContext.Log;
        }

        public bool Pay(decimal sum, Action posApiAction, Brarovo.Front.Api.UI.IViewManager viewManager, Brarovo.Front.Api.Data.Organization.IPointOfSale pointOfSale, out Result result, out string error)
        {
            _log.DebugInfo("Start");
            var merchantSettings = GetMerchant(pointOfSale);
            var posSetParameters = new System.Collections.Generic.Dictionary<string, string>();
            // The amount is sent as a string in coins, produced by the ConvertMoneyIntoCoins
            // extension, not as the decimal sum itself.
            posSetParameters.Add(PosApi.POS_AMOUNT, sum.ConvertMoneyIntoCoins());
            posSetParameters.Add(PosApi.POS_CURRENCY, _currencyUA);
            posSetParameters.Add(PosApi.POS_MERCHANT_ID, merchantSettings.MerchantId);
            // A false return stops here with whatever result and error the API set. A true return
            // can still count as failure below if the API also reported an error text.
            if (!_baseAPI.Action(posSetParameters, merchantSettings, posApiAction, viewManager, out result, out error))
            {
                _log.DebugError("ERROR: _baseAPI.Action");
                return false;
            }

            _log.DebugInfo("Finished");
            return string.IsNullOrEmpty(error);
        }

        public bool Return(decimal sum, Action posApiAction, Payment payment, Brarovo.Front.Api.UI.IViewManager viewManager, Brarovo.Front.Api.Data.Organization.IPointOfSale pointOfSale, out Result result, out string error)
        {
            _log.DebugInfo("Start");
            var posSetParameters = new System.Collections.Generic.Dictionary<string, string>();

            // A return refers back to the original transaction, so the identifiers stored on the
            // Payment are copied into the request.
            posSetParameters.Add(PosApi.POS_TRANS_ID, payment.TransactionId);
            posSetParameters.Add(PosApi.POS_TRANS_RECEIPT, payment.NumberReceipt);
            posSetParameters.Add(PosApi.POS_AMOUNT, sum.ConvertMoneyIntoCoins());
            posSetParameters.Add(PosApi.POS_CURRENCY, _currencyUA);
            posSetParameters.Add(PosApi.POS_TRANS_CODE, payment.TransactionCode);
            posSetParameters.Add(PosApi.POS_TRANS_APPROVAL, payment.OriginalAuthorizationCode);
            posSetParameters.Add(PosApi.POS_TRANS_ACTION, payment.CodeOriginalOperation);
            posSetParameters.Add(PosApi.POS_TRANS_MSGCODE, payment.CodeOriginalMessage);
            // The merchant id comes from the original payment, not from the merchant resolved
            // below. The refund therefore names the merchant that took the payment, while the
            // merchant settings passed to the call follow the current point of sale.
            posSetParameters.Add(PosApi.POS_MERCHANT_ID, payment.MerchantId);
            var merchantSettings = GetMerchant(pointOfSale);
            if (!_baseAPI.Action(posSetParameters, merchantSettings, posApiAction, viewManager, out result, out error))
            {
                _log.DebugError("ERROR: _baseAPI.Action");
                return false;
            }
            
            _log.DebugInfo("Finished");
            return string.IsNullOrEmpty(error);
        }

        /// <summary>
        /// Picks the merchant by cash register name: the fixed default name in single-terminal
        /// mode, or the point of sale's name when multi-terminal mode is on. The first configured
        /// entry with an exactly equal name wins, and later duplicates are ignored. Example: with
        /// multi-terminal on and a point of sale named Bar 2, only an entry whose CashRegisterName
        /// is exactly "Bar 2" is used; otherwise the exception below is thrown.
        /// </summary>
        private MerchantSettings GetMerchant(Brarovo.Front.Api.Data.Organization.IPointOfSale pointOfSale)
        {
            _log.StartMethod();
            var cashRegisterName = _settingsProvider.DefaultCashRegisterName;
            if (_settingsProvider.UseMultiTerminalMerchantId)
            {
                _log.DebugInfo($"UseMultyTerminalMerchantId is true, cashRegisterName is {pointOfSale.Name}");
                cashRegisterName = pointOfSale.Name;
            }

            var merchantSettings = _settingsProvider.GetMerchantSettings()
                .FirstOrDefault(x => x.CashRegisterName == cashRegisterName);
            if (merchantSettings == null)
            {
                _log.DebugError($"No cash register with that name was found in the configuration file." +
                                          $"Cash register is {pointOfSale.Name} Configuration file is", _settingsProvider.GetMerchantSettings());

                throw new PaymentActionFailedException($"There is no merchant in the configuration file. Cash register name {pointOfSale.Name}. Add this cash register to the configuration file.", false);
            }

            _log.FinishMethod("merchantSettings is", merchantSettings);
            return merchantSettings;
        }
    }
}
