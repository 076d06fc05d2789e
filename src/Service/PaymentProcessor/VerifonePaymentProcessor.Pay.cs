using System;
using CardPay;
using Brarovo.Front.Api.Data.Cheques;
using Brarovo.Front.Api.Data.Orders;
using Brarovo.Front.Api.Data.Organization;
using Brarovo.Front.Api.Data.Payments;
using Brarovo.Front.Api.Data.Security;
using Brarovo.Front.Api.Exceptions;
using Brarovo.Front.Api.UI;
using Brarovo.Front.Api.VerifonePaymentPlugin.Models;
using Brarovo.Front.Api.VerifonePaymentPlugin.Extensions;

namespace Brarovo.Front.Api.VerifonePaymentPlugin.Service.PaymentProcessor
{
    using Brarovo.Front.Api;
    using Brarovo.Front.Api.VerifonePaymentPlugin.Resources;
    using Brarovo.Front.Api.VerifonePaymentPlugin.Storages.Models;

    internal sealed partial class VerifonePaymentProcessor : IPaymentProcessor
    {
        #region IPaymentProcessor Implementation

        /// <summary>
        /// Проводит платеж.
        /// </summary>
        /// <param name="sum">Сумма платежа для проведения.</param>
        /// <param name="order">Закрываемый заказ.</param>
        /// <param name="paymentItem">Закрываемый платеж..</param>
        /// <param name="transactionId">Id транзакции.</param>
        /// <param name="pointOfSale">Точка продаж.</param>
        /// <param name="cashier">Кассир.</param>
        /// <param name="operationService">Сервис операций.</param>
        /// <param name="printer">Принтер чеков.</param>
        /// <param name="viewManager">Виден в окне FastCash. Позволяет открыть любое окно и задать изменения информации</param>
        /// <param name="context">Контекст. Характеризует состояние интерфейса в момент создания контрола. Его можно получить в случае, если контрол отображен непосредственно в UI</param>
        public void Pay(decimal sum, IOrder order, IPaymentItem paymentItem, Guid transactionId, IPointOfSale pointOfSale, IUser cashier,
            IOperationService operationService, IReceiptPrinter printer, IViewManager viewManager, IPaymentDataContext context)
        {
            _log.DebugInfo("Start");

            if (!_paymentManager.Pay(sum, PosApi.Action.actPurchaseReader, viewManager, pointOfSale, out Result result, out string error))
            {
                _log.DebugError("Connection is ERROR:", error);
                throw new PaymentActionFailedException(error, false);
            }

            //Данные из полученного result
            if (result.Receipt == null || result.TransRcpt == null || result.MerchantId == null || result.Rrn == null || result.Approval == null)
            {
                _log.DebugError("result is", result);
                if (string.IsNullOrEmpty(error))
                {
                    error = Resource.NoReceiptWasReceivedFromTerminal;
                }

                throw new PaymentActionFailedException(error, false);
            }
            //Создаем класс Payment и заполняем данными, переданными из терминала.
            var payment = Payment.CreateNew(transactionId, result.Receipt, result.TransRcpt, result.MerchantId, result.Rrn, result.Approval, $"{PosApi.Action.actPurchaseReader}", $"{result.Response}", order.OpenTime);

            //создание и запись в БД операции.
            _log.DebugInfo("payment is:", payment);
            _storage.SaveOrUpdate(payment);

            //Выводим на печать чек от терминала.
            result.SaveCustomData(context, _log);
            if (_settingsProvider.PrinterReceipt)
            {
                TryPrint(printer, result);
            }
            _log.DebugInfo("Finished");
        }

        #endregion
    }
}
