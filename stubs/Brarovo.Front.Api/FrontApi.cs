/*
 * Stand-in for the front-office host program's plug-in API (Brarovo.Front.Api), which can't be had
 * here. It holds only the types and members the plug-in calls, written from its callers; the host's
 * part is played by stubs/FrontHost, which sets PluginContext up through Initialize.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Xml.Linq;
using Brarovo.Front.Api.Data.Cheques;
using Brarovo.Front.Api.Data.Device;
using Brarovo.Front.Api.Data.Device.Results;
using Brarovo.Front.Api.Data.Device.Tasks;
using Brarovo.Front.Api.Data.Orders;
using Brarovo.Front.Api.Data.Organization;
using Brarovo.Front.Api.Data.Payments;
using Brarovo.Front.Api.Data.Security;
using Brarovo.Front.Api.Data.View;
using Brarovo.Front.Api.Devices;
using Brarovo.Front.Api.UI;

namespace Brarovo.Front.Api
{
    public static class PluginContext
    {
        private static Action _shutdown;

        public static ILog Log { get; private set; }
        public static IOperationService Operations { get; private set; }
        public static IPluginIntegrationService Integration { get; private set; }
        public static INotificationService Notifications { get; private set; }

        public static void Initialize(ILog log, IOperationService operations, IPluginIntegrationService integration,
            INotificationService notifications, Action shutdown)
        {
            Log = log;
            Operations = operations;
            Integration = integration;
            Notifications = notifications;
            _shutdown = shutdown;
        }

        public static void Shutdown() => _shutdown?.Invoke();
    }

    public interface IFrontPlugin : IDisposable
    {
    }

    public interface ILog
    {
        void Info(string message);
        void Warn(string message);
        void Error(string message);
        void Error(string message, Exception exception);
    }

    public interface IOperationService
    {
        void AddNotificationMessage(string message, string source);
        void AddErrorMessage(string message, string source);
        IDisposable AddButtonToPluginsMenu(string caption, Action<(IViewManager, IReceiptPrinter)> callback);
        IDisposable RegisterPaymentSystem(IPaymentProcessor paymentProcessor);
        IDisposable RegisterChequeTaskProcessor(IChequeTaskProcessor chequeTaskProcessor);
        HostTerminalSettings GetHostTerminalSettings();
    }

    public class HostTerminalSettings
    {
        public CultureInfo Culture { get; set; }
        public CultureInfo UICulture { get; set; }
    }

    public interface IPluginIntegrationService
    {
        string GetConfigsDirectoryPath();
        string GetDataStorageDirectoryPath();
    }

    public interface INotificationService
    {
        IObservable<(CultureInfo, CultureInfo)> CurrentCultureChanged { get; }
    }

    public interface IPaymentProcessor
    {
        string PaymentSystemKey { get; }
        string PaymentSystemName { get; }
        bool CanPaySilently(decimal sum, Guid? orderId, Guid paymentTypeId, IPaymentDataContext context);
        void CollectData(Guid orderId, Guid paymentTypeId, IUser cashier, IReceiptPrinter printer, IViewManager viewManager, IPaymentDataContext context);
        void Pay(decimal sum, IOrder order, IPaymentItem paymentItem, Guid transactionId, IPointOfSale pointOfSale, IUser cashier,
            IOperationService operationService, IReceiptPrinter printer, IViewManager viewManager, IPaymentDataContext context);
        void ReturnPayment(decimal sum, Guid? orderId, Guid paymentTypeId, Guid transactionId, IPointOfSale pointOfSale, IUser cashier,
            IReceiptPrinter printer, IViewManager viewManager, IPaymentDataContext context);
        void OnPaymentAdded(IOrder order, IPaymentItem paymentItem, IUser cashier, IOperationService operationService, IReceiptPrinter printer, IViewManager viewManager, IPaymentDataContext context);
        void OnPaymentDeleting(IOrder order, IPaymentItem paymentItem, IUser cashier, IOperationService operationService, IReceiptPrinter printer, IViewManager viewManager, IPaymentDataContext context);
        void AfterDoFfd11CorrectionOnPaymentOrderAction(Ffd11CorrectionTask correctionTask, PostResult result, ICashRegisterInfo device, IOperationService operationService, IViewManager viewManager);
    }
}

namespace Brarovo.Front.Api.Attributes
{
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class PluginLicenseModuleIdAttribute : Attribute
    {
        public PluginLicenseModuleIdAttribute(int moduleId)
        {
        }
    }
}

namespace Brarovo.Front.Api.Exceptions
{
    public class PluginSettingsException : Exception
    {
        public PluginSettingsException(string message, params object[] args)
            : base(args.Length == 0 ? message : string.Format(message, args))
        {
        }
    }

    public class PaymentActionFailedException : Exception
    {
        public PaymentActionFailedException(string message, bool retry) : base(message)
        {
        }
    }
}

namespace Brarovo.Front.Api.Extensions
{
    /// <summary>Holds the host's extension methods; the plug-in only names the namespace.</summary>
    internal static class HostExtensions
    {
    }
}

namespace Brarovo.Front.Api.UI
{
    public enum ButtonWidth
    {
        FULL
    }

    public interface IViewManager
    {
        InputDialogResult ShowInputDialog(string title, InputDialogTypes type, object initialValue = null, string hint = null, string format = null);
        void ShowErrorPopup(string message);
        void ChangeProgressBarMessage(string message);
        T ShowChooserPopup<T>(string title, IReadOnlyList<T> items, Func<T, string> getItemText, T selectedItem, ButtonWidth buttonWidth) where T : class;
    }

    public interface IReceiptPrinter
    {
        void Print(ReceiptSlip slip);
    }
}

namespace Brarovo.Front.Api.Data.View
{
    public enum InputDialogTypes
    {
        Number
    }

    public class InputDialogResult
    {
    }

    public class NumberInputDialogResult : InputDialogResult
    {
        public NumberInputDialogResult(int number) => Number = number;

        public int Number { get; }
    }
}

namespace Brarovo.Front.Api.Data.Cheques
{
    public class ReceiptSlip
    {
        public XElement Doc { get; set; }
    }

    public interface IPaymentDataContext
    {
        void SetCustomData(string data);
    }
}

namespace Brarovo.Front.Api.Data.Organization
{
    public interface IPointOfSale
    {
        string Name { get; }
    }
}

namespace Brarovo.Front.Api.Data.Orders
{
    public interface IOrder
    {
        DateTime OpenTime { get; }
    }
}

namespace Brarovo.Front.Api.Data.Payments
{
    public interface IPaymentItem
    {
    }
}

namespace Brarovo.Front.Api.Data.Security
{
    public interface IUser
    {
    }
}

namespace Brarovo.Front.Api.Data.Device
{
    public interface ICashRegisterInfo
    {
    }
}

namespace Brarovo.Front.Api.Data.Device.Results
{
    public class PostResult
    {
    }
}

namespace Brarovo.Front.Api.Data.Device.Tasks
{
    public class Ffd11CorrectionTask
    {
    }
}

namespace Brarovo.Front.Api.Devices
{
    public interface IChequeTaskProcessor
    {
    }
}
