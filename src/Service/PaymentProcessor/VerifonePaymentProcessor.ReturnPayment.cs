/*
 * Refunds a stored card payment, found by its transaction id, through the terminal. A payment that
 * is missing or already returned is refused with PaymentActionFailedException before the terminal
 * is used. After the refund succeeds, the payment is saved again marked as removed, the terminal
 * result goes to the payment data context, and the receipt is printed when the settings ask for
 * it.
 */
using System;
using CardPay;
using Brarovo.Front.Api.Data.Cheques;
using Brarovo.Front.Api.Data.Organization;
using Brarovo.Front.Api.Data.Security;
using Brarovo.Front.Api.Exceptions;
using Brarovo.Front.Api.UI;
using Brarovo.Front.Api.VerifonePaymentPlugin.Extensions;
using Brarovo.Front.Api.VerifonePaymentPlugin.Models;
using System.Collections.Generic;
using Brarovo.Front.Api;
using Brarovo.Front.Api.VerifonePaymentPlugin.Storages.Models;
using Brarovo.Front.Api.VerifonePaymentPlugin.Resources;

namespace Brarovo.Front.Api.VerifonePaymentPlugin.Service.PaymentProcessor
{
    partial class VerifonePaymentProcessor
    {
        #region ReturnPayment
        /// <summary>
        /// Возвращает платеж.
        /// </summary>
        /// <param name="sum">Сумма платежа для возврата остатка.</param>
        /// <param name="orderId">id заказа к которому привязан платеж.</param>
        /// <param name="paymentTypeId">id платежного типа.</param>
        /// <param name="transactionId">id транзакции возврата.</param>
        /// <param name="pointOfSale">Точка продаж.</param>
        /// <param name="cashier">Кассир.</param>
        /// <param name="printer">Принтер чеков.</param>
        /// <param name="viewManager">Окно.</param>
        public void ReturnPayment(decimal sum, Guid? orderId, Guid paymentTypeId, Guid transactionId, IPointOfSale pointOfSale, IUser cashier, IReceiptPrinter printer, IViewManager viewManager, IPaymentDataContext context)
        {
            _log.DebugInfo("Start");

            Payment payment = _storage.GetPaymentByTransactionId(transactionId);

            // A null result means no payment was stored under this transaction id, so there is
            // nothing to refund.
            if(payment == null)
            {
                _log.DebugError($"payment is null:: orderId is {orderId}, paymentTypeId is {paymentTypeId}");
                throw new PaymentActionFailedException($"{Resource.CannotBeReturned}.", false);
            }

            // Remove is set once a payment has been refunded, so this check refuses a second
            // refund of the same transaction.
            if (payment.Remove)
            {
                _log.DebugError("payment.Remove is true:: This order has already been returned");
                throw new PaymentActionFailedException(Resource.AlreadyBeenReturned, false);
            }

            // The terminal refund runs before any change to storage. If it fails, the terminal's
            // error text becomes the exception message and the payment stays unmarked, so it can
            // still be returned later.
            if (!_paymentManager.Return(sum, PosApi.Action.actRefundReader, payment, viewManager, pointOfSale, out Result result, out string error))
            {
                _log.DebugError("Error processing return:", error);
                throw new PaymentActionFailedException(error, false);
            }

            //изменение данных в БД и запись в бд
            _storage.SaveOrUpdate(Payment.RemovePayment(payment, DateTime.Now));

            //Вывод чека.
            result.SaveCustomData(context, _log);
            // Custom data is saved before this check, so it is kept even when receipt printing is
            // off.
            if (_settingsProvider.PrinterReceipt)
            {
                TryPrint(printer, result);
            }
            _log.DebugInfo("Finished");
        }
        #endregion
    }
}
