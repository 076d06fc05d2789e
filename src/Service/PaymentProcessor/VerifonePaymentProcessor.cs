using System;
using CardPay;
using Brarovo.Front.Api.Data.Cheques;
using Brarovo.Front.Api.Data.Device;
using Brarovo.Front.Api.Data.Device.Results;
using Brarovo.Front.Api.Data.Device.Tasks;
using Brarovo.Front.Api.Data.Orders;
using Brarovo.Front.Api.Data.Organization;
using Brarovo.Front.Api.Data.Payments;
using Brarovo.Front.Api.Data.Security;
using Brarovo.Front.Api.Exceptions;
using Brarovo.Front.Api.UI;
using Brarovo.Front.Api.VerifonePaymentPlugin.Extensions;
using Brarovo.Front.Api.VerifonePaymentPlugin.Interfaces;

namespace Brarovo.Front.Api.VerifonePaymentPlugin.Service.PaymentProcessor
{
    internal sealed partial class VerifonePaymentProcessor : IPaymentProcessor
    {
        #region IPaymentProcessor Constructor

        public VerifonePaymentProcessor(IPaymentManager paymentManager, IPluginContextWrapper pluginContext, IStorage storage, ISettingsProvider settingsProvider)
        {
            _operationService = pluginContext.OperationService;
            _settingsProvider = settingsProvider;
            _paymentManager = paymentManager;
            _log = pluginContext.Log;
            _storage = storage;
        }

        #endregion
        #region IPaymentProcessor Properties

        /// <summary>
        /// Ключ платежной системы, указанный в файле install.xml проекта..
        /// </summary>
        public string PaymentSystemKey
        {
            get
            {
                return "VerifonePaymentPlugin";
            }
        }

        /// <summary>
        /// Название платежной системы, указанное в файле install.xml проекта.
        /// </summary>
        public string PaymentSystemName
        {
            get
            {
                return "VerifonePaymentPlugin";
            }
        }

        #endregion

        #region IPaymentProcessor Implementation

        /// <summary>
        /// Признак того, что платеж может быть проведен в фоновом режиме.
        /// </summary>
        /// <param name="sum">Сумма платежа для проведения.</param>
        /// <param name="orderId">Заказ, по которому проводится платеж.</param>
        /// <param name="paymentTypeId">Id типа платежа.</param>
        /// <param name="context">Контекст. Характеризует состояние интерфейса в момент создания контрола. Его можно получить в случае, если контрол отображен непосредственно в UI.</param>
        public bool CanPaySilently(decimal sum, Guid? orderId, Guid paymentTypeId, IPaymentDataContext context)
        {
            return false;
        }

        /// <summary>
        /// Собирает информацию о платеже через внешний интерфейс.
        /// </summary>
        /// <param name="orderId">id открываемого заказа.</param>
        /// <param name="paymentTypeId">id типа платежа.</param>
        /// <param name="cashier">Кассир.</param>
        /// <param name="printer">Принтер чеков.</param>
        /// <param name="viewManager">Виден в окне FastCash. Позволяет открыть любое окно и задать изменения информации.</param>
        /// <param name="context">Контекст. Характеризует состояние интерфейса в момент создания контрола. Его можно получить в случае, если контрол отображен непосредственно в UI.</param>
        public void CollectData(Guid orderId, Guid paymentTypeId, IUser cashier, IReceiptPrinter printer, IViewManager viewManager, IPaymentDataContext context)
        {
        }

        #endregion
        /// <summary>
        /// Вызывается при добавлении платежа к открываемому заказу.
        /// </summary>
        /// <param name="order">Заказ, по которому проводится платеж.</param>
        /// <param name="paymentItem">Закрываемый платеж.</param>
        /// <param name="cashier">Касчир.</param>
        /// <param name="operationService">Сервис операций.</param>
        /// <param name="printer">Принтер чеков.</param>
        /// <param name="viewManager">Виден в окне FastCash. Позволяет открыть любое окно и задать изменения информации.</param>
        /// <param name="context">Контекст. Характеризует состояние интерфейса в момент создания контрола. Его можно получить в случае, если контрол отображен непосредственно в UI.</param>
        public void OnPaymentAdded(IOrder order, IPaymentItem paymentItem, IUser cashier, IOperationService operationService, IReceiptPrinter printer, IViewManager viewManager, IPaymentDataContext context)
        {
        }

        /// <summary>
        /// Вызывается при удалении платежа. Отражает подготовку к окончательному удалению платежа, но не сам факт удаления.
        /// </summary>
        /// <param name="order">Заказ, по которому проводится платеж.</param>
        /// <param name="paymentItem">Закрываемый платеж.</param>
        /// <param name="cashier">Кассир.</param>
        /// <param name="operationService">Сервис операций.</param>
        /// <param name="printer">Принтер чеков.</param>
        /// <param name="viewManager">Виден в окне FastCash. Позволяет открыть любое окно и задать изменения информации.</param>
        /// <param name="context">Контекст. Характеризует состояние интерфейса в момент создания контрола. Его можно получить в случае, если контрол отображен непосредственно в UI.</param>
        public void OnPaymentDeleting(IOrder order, IPaymentItem paymentItem, IUser cashier, IOperationService operationService, IReceiptPrinter printer, IViewManager viewManager, IPaymentDataContext context)
        {
        }

        #region SendCorrectionGoods
        /// <summary>
        /// Вызывается, после отправки коррекционного пробития.
        /// </summary>
        /// <param name="correctionTask">Коррекционная задача.</param>
        /// <param name="result">Результат выполнения задачи.</param>
        /// <param name="device">Устройство в котором был выполнен коррекционный чек.</param>
        /// <param name="operationService">Сервис, который позволяет добавить сообщения в журнал операций, о которых узнает пользователь.</param>
        /// <param name="viewManager">ViewManager имеет доступ к окнам и способам их открытия через специальные ViewProcessor.</param>
        public void AfterDoFfd11CorrectionOnPaymentOrderAction(Ffd11CorrectionTask correctionTask, PostResult result, ICashRegisterInfo device, IOperationService operationService, IViewManager viewManager)
        {
        }
        #endregion

        #region VerifonePaymentProcessor Private Methods
        private void TryPrint(IReceiptPrinter printer, Models.Result result)
        {
            try
            {
                var printingReceiptOnPrinter = result?.GetReceiptSlipToPrint() ?? new ReceiptSlip();
                _log.DebugInfo("printingReceiptOnPrinter is", printingReceiptOnPrinter);
                printer.Print(printingReceiptOnPrinter);
            }
            catch (Exception e)
            {
                _log.DebugError("Error print", e);
                _operationService.AddErrorMessage(e.Message, PaymentSystemKey);
            }
        }
        #endregion
        #region Fields

        private readonly IOperationService _operationService;
        private readonly ISettingsProvider _settingsProvider;
        private readonly IPaymentManager _paymentManager;
        //Экземпляр IPluginContext interface для доступа к различным данным или настройкам.
        private readonly ILog _log;
        //Экземпляр IStorage. Для создания плагиновой базы данных.
        private readonly IStorage _storage;
        #endregion
    }
}
