/*
 * Runs card payments and refunds for a cash register through IVerifoneAPI. Each call first
 * resolves the merchant terminal that serves the register, through GetMerchant. In multi-terminal
 * mode this goes through GetMultiTerminal, which may ask the user to pick a terminal. The call
 * then builds the terminal parameters and sends the requested action. Success comes back as a
 * bool, with the terminal's result and any error text in out parameters.
 */
using CardPay;
using Microsoft.Extensions.DependencyInjection;
using Brarovo.Front.Api.Data.Organization;
using Brarovo.Front.Api.Exceptions;
using Brarovo.Front.Api.Extensions;
using Brarovo.Front.Api.UI;
using Brarovo.Front.Api.VerifonePaymentPlugin.Extensions;
using Brarovo.Front.Api.VerifonePaymentPlugin.Interfaces;
using Brarovo.Front.Api.VerifonePaymentPlugin.Models;
using Brarovo.Front.Api.VerifonePaymentPlugin.Resources;
using Brarovo.Front.Api.VerifonePaymentPlugin.Storages.Models;
using System.Collections.Generic;
using System.Linq;
using static CardPay.PosApi;

namespace Brarovo.Front.Api.VerifonePaymentPlugin.Service.Project.PosnetAPI
{
    internal class PaymentManager : IPaymentManager
    {
        private readonly ISettingsProvider _settingsProvider;
        private readonly IVerifoneAPI _baseAPI;
        private readonly ILog _log;

        /// <summary>
        /// Sent as POS_CURRENCY with every payment and refund.
        /// </summary>
        private const string _currencyUA = "980";

        public PaymentManager(IVerifoneAPI verifoneAPI, ISettingsProvider settingsProvider, IPluginContextWrapper pluginContext)
        {
            this._settingsProvider = settingsProvider;
            this._baseAPI = verifoneAPI;
            this._log = pluginContext.Log;
        }

        /// <summary>
        /// Returns false when the terminal call fails. It also returns false when the call succeeds
        /// but leaves error text. The amount is passed through ConvertMoneyIntoCoins, and the
        /// merchant ID comes from the resolved terminal.
        /// </summary>
        public bool Pay(decimal sum, CardPay.PosApi.Action posApiAction, IViewManager viewManager, IPointOfSale pointOfSale,
            out Result result, out string error)
        {
            this._log.DebugInfo("Start");

            // The merchant is resolved before anything else, so a missing terminal or a cancelled
            // choice throws PaymentActionFailedException before any terminal is contacted.
            MerchantSettings merchant = GetMerchant(pointOfSale, viewManager);

            var posSetParameters = new Dictionary<string, string>
            {
                { POS_AMOUNT, sum.ConvertMoneyIntoCoins() },
                { POS_CURRENCY, _currencyUA },
                { POS_MERCHANT_ID, merchant.MerchantId }
            };

            if (!this._baseAPI.Action(posSetParameters, merchant,
                posApiAction, viewManager, out result, out error))
            {
                this._log.DebugError("ERROR: _baseAPI.Action");

                return false;
            }

            this._log.DebugInfo("Finished");

            return string.IsNullOrEmpty(error);
        }

        public bool Return(decimal sum, CardPay.PosApi.Action posApiAction, Payment payment,
            IViewManager viewManager, IPointOfSale pointOfSale, out Result result, out string error)
        {
            this._log.DebugInfo("Start");

            // A refund refers back to the original payment. Its transaction ID, receipt number,
            // codes and merchant ID come from the stored Payment. The terminal that receives the
            // request, however, is resolved from the current cash register.
            var posSetParameters = new Dictionary<string, string>
            {
                { POS_TRANS_ID, payment.TransactionId },
                { POS_TRANS_RECEIPT, payment.NumberReceipt },
                { POS_AMOUNT, sum.ConvertMoneyIntoCoins() },
                { POS_CURRENCY, _currencyUA },
                { POS_TRANS_CODE, payment.TransactionCode },
                { POS_TRANS_APPROVAL, payment.OriginalAuthorizationCode },
                { POS_TRANS_ACTION, payment.CodeOriginalOperation },
                { POS_TRANS_MSGCODE, payment.CodeOriginalMessage },
                { POS_MERCHANT_ID, payment.MerchantId }
            };

            MerchantSettings merchant = GetMerchant(pointOfSale, viewManager);

            if (!this._baseAPI.Action(posSetParameters, merchant,
                posApiAction, viewManager, out result, out error))
            {
                this._log.DebugError("ERROR: _baseAPI.Action");

                return false;
            }

            this._log.DebugInfo("Finished");

            return string.IsNullOrEmpty(error);
        }

        private MerchantSettings GetMerchant(IPointOfSale pointOfSale, IViewManager viewManager)
        {
            this._log.StartMethod();

            // In single-terminal mode the lookup uses DefaultCashRegisterName, the same name
            // SettingsProvider gives its only entry. It therefore finds that entry whatever the
            // register's own name is.
            var merchant = _settingsProvider.UseMultiTerminalMerchantId ? GetMultiTerminal(pointOfSale, viewManager) :
                _settingsProvider.GetMerchantSettings().FirstOrDefault(x => x.CashRegisterName == _settingsProvider.DefaultCashRegisterName);

            // A null merchant here means no entry matched the register. The error is logged
            // together with the whole merchant list before the exception is thrown.
            if (merchant == null)
            {
                this._log.DebugError(string.Format(Resource.ThereIsNoMerchant, pointOfSale.Name),
                   _settingsProvider.GetMerchantSettings());

                throw new PaymentActionFailedException("There is no merchant in the configuration file. Cash register name " +
                    $"{pointOfSale.Name}. Add this cash register to the configuration file.", false);
            }
            this._log.FinishMethod("merchant is", merchant);

            return merchant;
        }

        /// <summary>
        /// Matches entries whose CashRegisterName equals the register's name exactly. A single
        /// match is returned directly. No match returns null, which GetMerchant then rejects. Two
        /// or more matches open a chooser listing their TerminalName values, and a null choice
        /// throws PaymentActionFailedException.
        /// </summary>
        private MerchantSettings GetMultiTerminal(IPointOfSale pointOfSale, IViewManager viewManager)
        {
            this._log.StartMethod("GetMultiTerminal is true, cashRegisterName is " + pointOfSale.Name);

            var merchants = _settingsProvider.GetMerchantSettings().Where(x =>
                  x.CashRegisterName == pointOfSale.Name).ToList();

            if (merchants == null || merchants.Count == 0)
            {
                this._log.DebugError("No cash register with that name was found in the configuration file." +
                    "Cash register is " + pointOfSale.Name);

                return default;
            }
            else if (merchants.Count == 1)
            {
                this._log.FinishMethod();

                return merchants[0];
            }
            var merchant = viewManager.ShowChooserPopup("CashRegisterName", merchants,
                x => x.TerminalName, null, ButtonWidth.FULL);

            if (merchant == null)
            {
                this._log.DebugError("The transaction was cancelled. No payment terminal was selected.");

                throw new PaymentActionFailedException(Resource.TheTransactionWasCancelled, false);
            }

            this._log.FinishMethod();

            return merchant;
        }
    }
}
