// The host's side for the tests: PluginContext set up as stubs/FrontHost sets it, over a temporary
// folder, recording what the plug-in registers, shows, prints and logs. Dialogs and choosers answer
// from a queue (null when empty). Disposing it reloads the settings and removes the folder.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reactive.Subjects;
using Brarovo.Front.Api;
using Brarovo.Front.Api.Data.Cheques;
using Brarovo.Front.Api.Data.Orders;
using Brarovo.Front.Api.Data.Organization;
using Brarovo.Front.Api.Data.View;
using Brarovo.Front.Api.Devices;
using Brarovo.Front.Api.UI;
using Brarovo.Front.Api.VerifonePaymentPlugin.Properties;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Brarovo.Front.Api.VerifonePaymentPlugin.Tests
{
    /// <summary>
    /// One object plays every host role the plug-in asks for, so PluginContext receives the same
    /// instance for each of them.
    /// </summary>
    internal sealed class TestHost : IDisposable, ILog, IOperationService, IPluginIntegrationService, INotificationService,
        IViewManager, IReceiptPrinter, IPaymentDataContext, IPointOfSale, IOrder
    {
        /// <summary>
        /// Each host gets its own uniquely named folder, so config, data and log files never carry
        /// over between tests.
        /// </summary>
        internal readonly string Folder = Path.Combine(Path.GetTempPath(), "vpp-" + Guid.NewGuid().ToString("N"));
        internal readonly List<string> Notifications = new List<string>(), Errors = new List<string>(), Popups = new List<string>(),
            Progress = new List<string>(), Printed = new List<string>(), CustomData = new List<string>(), Log = new List<string>();
        internal readonly List<string> Registered = new List<string>();
        internal readonly Dictionary<string, Action<(IViewManager, IReceiptPrinter)>> Buttons = new Dictionary<string, Action<(IViewManager, IReceiptPrinter)>>();
        /// <summary>
        /// Shared by the input dialog and the chooser in call order. The dialog casts what it takes
        /// to InputDialogResult, and the chooser reads a non-string answer as null.
        /// </summary>
        internal readonly Queue<object> Answers = new Queue<object>();
        internal readonly Subject<(CultureInfo, CultureInfo)> CultureChanged = new Subject<(CultureInfo, CultureInfo)>();
        internal IPaymentProcessor PaymentProcessor;
        /// <summary>
        /// Set only by the shutdown callback passed to PluginContext.
        /// </summary>
        internal bool ShutdownRequested;

        internal TestHost(string pointOfSale = "FrontDesk")
        {
            Name = pointOfSale;
            PluginContext.Initialize(this, this, this, this, () => ShutdownRequested = true);
        }

        /// <summary>
        /// Reads the terminal log from the host's folder. File.ReadAllText throws if nothing has
        /// been logged there yet.
        /// </summary>
        internal string TerminalLog => File.ReadAllText(Path.Combine(Folder, "Logs", "VerifonePaymentPluginLogTerminal.txt"));

        /// <summary>
        /// Throws KeyNotFoundException if no button with that caption was added.
        /// </summary>
        internal void Click(string caption) => Buttons[caption]((this, this));

        public void Dispose()
        {
            // Reload discards every setting a test changed, and the folder is removed with all its
            // contents.
            Settings.Default.Reload();
            if (Directory.Exists(Folder))
                Directory.Delete(Folder, true);
        }

        /// <summary>
        /// Disposing the returned object removes one matching entry. If the same text was
        /// registered twice, one copy remains.
        /// </summary>
        private IDisposable Register(string what)
        {
            Registered.Add(what);
            return new Registration(() => Registered.Remove(what));
        }

        public string Name { get; }
        public DateTime OpenTime { get; } = new DateTime(2026, 12, 1, 10, 30, 0);

        public void Info(string message) => Log.Add(message);
        public void Warn(string message) => Log.Add(message);
        public void Error(string message) => Log.Add(message);
        public void Error(string message, Exception exception) => Log.Add(message + " " + exception.Message);

        public void AddNotificationMessage(string message, string source) => Notifications.Add(message);
        public void AddErrorMessage(string message, string source) => Errors.Add(message);

        public IDisposable AddButtonToPluginsMenu(string caption, Action<(IViewManager, IReceiptPrinter)> callback)
        {
            // A second button with the same caption replaces the callback but adds another
            // "button" entry to Registered.
            Buttons[caption] = callback;
            return Register("button " + caption);
        }

        public IDisposable RegisterPaymentSystem(IPaymentProcessor paymentProcessor)
        {
            PaymentProcessor = paymentProcessor;
            return Register("payment system " + paymentProcessor.PaymentSystemKey);
        }

        public IDisposable RegisterChequeTaskProcessor(IChequeTaskProcessor chequeTaskProcessor) => Register("cheque task processor");

        /// <summary>
        /// Fixed cultures, so culture-dependent behaviour is the same on any machine running the
        /// tests.
        /// </summary>
        public HostTerminalSettings GetHostTerminalSettings() =>
            new HostTerminalSettings { Culture = new CultureInfo("uk-UA"), UICulture = new CultureInfo("en-GB") };

        public string GetConfigsDirectoryPath() => Path.Combine(Folder, "Config", "Plugin");
        public string GetDataStorageDirectoryPath() => Path.Combine(Folder, "Data");

        /// <summary>
        /// Returns a new observable on each access. Every subscription is recorded as a culture
        /// handler, and values pushed into CultureChanged reach all current subscribers.
        /// </summary>
        public IObservable<(CultureInfo, CultureInfo)> CurrentCultureChanged => new CultureObservable(this);

        public InputDialogResult ShowInputDialog(string title, InputDialogTypes type, object initialValue = null, string hint = null, string format = null) =>
            (InputDialogResult)(Answers.Count > 0 ? Answers.Dequeue() : null);

        public void ShowErrorPopup(string message) => Popups.Add(message);
        public void ChangeProgressBarMessage(string message) => Progress.Add(message);

        public T ShowChooserPopup<T>(string title, IReadOnlyList<T> items, Func<T, string> getItemText, T selectedItem, ButtonWidth buttonWidth) where T : class
        {
            var answer = Answers.Count > 0 ? Answers.Dequeue() as string : null;
            // Returns the first item whose text equals the answer. With no answer this is null
            // unless some item's text is itself null.
            return items.FirstOrDefault(x => getItemText(x) == answer);
        }

        /// <summary>
        /// Records the values of the slip document's direct child elements, one entry per element.
        /// </summary>
        public void Print(ReceiptSlip slip) => Printed.AddRange(slip.Doc.Elements().Select(x => x.Value));
        public void SetCustomData(string data) => CustomData.Add(data);

        private sealed class CultureObservable : IObservable<(CultureInfo, CultureInfo)>
        {
            private readonly TestHost _host;

            internal CultureObservable(TestHost host) => _host = host;

            public IDisposable Subscribe(IObserver<(CultureInfo, CultureInfo)> observer)
            {
                var subscription = _host.CultureChanged.Subscribe(observer);
                var registration = _host.Register("culture handler");
                // Ending the subscription also removes its "culture handler" registration.
                return new Registration(() => { subscription.Dispose(); registration.Dispose(); });
            }
        }

        /// <summary>
        /// Runs its action on every Dispose call, so disposing twice removes twice.
        /// </summary>
        private sealed class Registration : IDisposable
        {
            private readonly Action _dispose;

            internal Registration(Action dispose) => _dispose = dispose;

            public void Dispose() => _dispose();
        }
    }
}
