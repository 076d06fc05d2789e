/*
 * Stand-in for the front-office host program, which can't be had here: a console host that sets
 * PluginContext up, creates VerifonePaymentPlugin as the host does, prints what the plug-in
 * registers, shows and prints, and then reads typed commands from standard input:
 *   pay SUM [POINT_OF_SALE]                      Pay on the registered payment system
 *   return TRANSACTION_ID SUM [POINT_OF_SALE]    ReturnPayment of that transaction
 *   buttons / button N                           list / click the plug-in menu buttons
 *   culture [CULTURE [UI_CULTURE]]               push CurrentCultureChanged
 *   quit
 * Dialogs and choosers read the next input line; an empty line cancels. Everything lies in one
 * folder (the first argument, by default "data" beside this program): Config/Plugin is the configs
 * folder, Data the data storage folder and Logs holds the host's and the terminal's logs.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reactive.Subjects;
using System.Threading;
using Brarovo.Front.Api;
using Brarovo.Front.Api.Data.Cheques;
using Brarovo.Front.Api.Data.Orders;
using Brarovo.Front.Api.Data.Organization;
using Brarovo.Front.Api.Data.View;
using Brarovo.Front.Api.Devices;
using Brarovo.Front.Api.UI;

namespace FrontHost
{
    internal static class Program
    {
        internal const string DefaultPointOfSale = "FrontDesk";

        private static int Main(string[] args)
        {
            var folder = Path.GetFullPath(args.Length > 0 ? args[0] : Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "data"));
            var host = new Host(folder);
            var shutdownRequested = false;
            PluginContext.Initialize(new FileLog(Path.Combine(folder, "Logs", "FrontHost.log")), host, host, host,
                () => shutdownRequested = true);

            var plugin = new Brarovo.Front.Api.VerifonePaymentPlugin.VerifonePaymentPlugin();
            if (shutdownRequested)
            {
                Console.WriteLine("plug-in asked to shut down");
                plugin.Dispose();
                return 1;
            }

            string line;
            while ((line = Console.ReadLine()) != null && line.Trim() != "quit")
            {
                try
                {
                    host.Execute(line.Trim().Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries));
                }
                catch (Exception e)
                {
                    Console.WriteLine("failed: " + e.Message);
                }
            }
            plugin.Dispose();
            return 0;
        }
    }

    internal sealed class Host : IOperationService, IPluginIntegrationService, INotificationService, IViewManager,
        IReceiptPrinter, IPaymentDataContext
    {
        private readonly string _folder;
        private readonly CultureInfo _culture = CultureInfo.CurrentCulture;
        private readonly CultureInfo _uiCulture = CultureInfo.CurrentUICulture;
        private readonly Subject<(CultureInfo, CultureInfo)> _cultureChanged = new Subject<(CultureInfo, CultureInfo)>();
        private readonly List<(string Caption, Action<(IViewManager, IReceiptPrinter)> Callback)> _buttons =
            new List<(string, Action<(IViewManager, IReceiptPrinter)>)>();
        private IPaymentProcessor _paymentProcessor;

        internal Host(string folder) => _folder = folder;

        internal void Execute(string[] words)
        {
            if (words.Length == 0)
                return;
            switch (words[0])
            {
                case "pay":
                    var transactionId = Guid.NewGuid();
                    Console.WriteLine("transaction " + transactionId);
                    Run(() => _paymentProcessor.Pay(Sum(words[1]), new Order(), null, transactionId, PointOfSale(words, 2),
                        null, this, this, this, this));
                    break;
                case "return":
                    Run(() => _paymentProcessor.ReturnPayment(Sum(words[2]), null, Guid.Empty, Guid.Parse(words[1]),
                        PointOfSale(words, 3), null, this, this, this));
                    break;
                case "buttons":
                    for (var i = 0; i < _buttons.Count; i++)
                        Console.WriteLine($"{i + 1}. {_buttons[i].Caption}");
                    break;
                case "button":
                    var button = _buttons[int.Parse(words[1]) - 1];
                    Console.WriteLine("clicked: " + button.Caption);
                    button.Callback((this, this));
                    break;
                case "culture":
                    _cultureChanged.OnNext((words.Length > 1 ? new CultureInfo(words[1]) : null,
                        words.Length > 2 ? new CultureInfo(words[2]) : null));
                    Console.WriteLine($"culture [{Thread.CurrentThread.CurrentCulture.Name}], ui culture [{Thread.CurrentThread.CurrentUICulture.Name}]");
                    break;
                default:
                    Console.WriteLine("unknown command: " + words[0]);
                    break;
            }
        }

        private static decimal Sum(string text) => decimal.Parse(text, CultureInfo.InvariantCulture);

        private static IPointOfSale PointOfSale(string[] words, int index) =>
            new PointOfSaleItem(words.Length > index ? string.Join(" ", words.Skip(index)) : Program.DefaultPointOfSale);

        private static void Run(Action payment)
        {
            try
            {
                payment();
                Console.WriteLine("done");
            }
            catch (Exception e)
            {
                Console.WriteLine("payment failed: " + e.Message);
            }
        }

        private static IDisposable Register(string what)
        {
            Console.WriteLine("registered " + what);
            return new Registration(() => Console.WriteLine("removed " + what));
        }

        public void AddNotificationMessage(string message, string source) => Console.WriteLine($"notification ({source}): {message}");

        public void AddErrorMessage(string message, string source) => Console.WriteLine($"error message ({source}): {message}");

        public IDisposable AddButtonToPluginsMenu(string caption, Action<(IViewManager, IReceiptPrinter)> callback)
        {
            var button = (caption, callback);
            _buttons.Add(button);
            var registration = Register("menu button: " + caption);
            return new Registration(() => { _buttons.Remove(button); registration.Dispose(); });
        }

        public IDisposable RegisterPaymentSystem(IPaymentProcessor paymentProcessor)
        {
            _paymentProcessor = paymentProcessor;
            var registration = Register("payment system: " + paymentProcessor.PaymentSystemName);
            return new Registration(() => { _paymentProcessor = null; registration.Dispose(); });
        }

        public IDisposable RegisterChequeTaskProcessor(IChequeTaskProcessor chequeTaskProcessor) =>
            Register("cheque task processor: " + chequeTaskProcessor.GetType().Name);

        public HostTerminalSettings GetHostTerminalSettings() => new HostTerminalSettings { Culture = _culture, UICulture = _uiCulture };

        public string GetConfigsDirectoryPath() => Path.Combine(_folder, "Config", "Plugin");

        public string GetDataStorageDirectoryPath() => Path.Combine(_folder, "Data");

        public IObservable<(CultureInfo, CultureInfo)> CurrentCultureChanged
        {
            get
            {
                Console.WriteLine("registered culture handler");
                return new CultureObservable(_cultureChanged);
            }
        }

        public InputDialogResult ShowInputDialog(string title, InputDialogTypes type, object initialValue = null, string hint = null, string format = null)
        {
            Console.WriteLine("input dialog: " + title);
            return int.TryParse(Console.ReadLine(), out var number) ? new NumberInputDialogResult(number) : null;
        }

        public void ShowErrorPopup(string message) => Console.WriteLine("error popup: " + message);

        public void ChangeProgressBarMessage(string message) => Console.WriteLine("progress: " + message);

        public T ShowChooserPopup<T>(string title, IReadOnlyList<T> items, Func<T, string> getItemText, T selectedItem, ButtonWidth buttonWidth) where T : class
        {
            Console.WriteLine("chooser: " + title);
            for (var i = 0; i < items.Count; i++)
                Console.WriteLine($"  {i + 1}. {getItemText(items[i])}");
            return int.TryParse(Console.ReadLine(), out var number) && number >= 1 && number <= items.Count ? items[number - 1] : null;
        }

        public void Print(ReceiptSlip slip)
        {
            foreach (var line in slip.Doc?.Elements() ?? Enumerable.Empty<System.Xml.Linq.XElement>())
                Console.WriteLine("slip: " + line.Value);
        }

        public void SetCustomData(string data) => Console.WriteLine("custom data: " + data);

        private sealed class CultureObservable : IObservable<(CultureInfo, CultureInfo)>
        {
            private readonly IObservable<(CultureInfo, CultureInfo)> _source;

            internal CultureObservable(IObservable<(CultureInfo, CultureInfo)> source) => _source = source;

            public IDisposable Subscribe(IObserver<(CultureInfo, CultureInfo)> observer)
            {
                var subscription = _source.Subscribe(observer);
                return new Registration(() => { subscription.Dispose(); Console.WriteLine("removed culture handler"); });
            }
        }
    }

    internal sealed class Registration : IDisposable
    {
        private Action _dispose;

        internal Registration(Action dispose) => _dispose = dispose;

        public void Dispose()
        {
            _dispose?.Invoke();
            _dispose = null;
        }
    }

    internal sealed class PointOfSaleItem : IPointOfSale
    {
        internal PointOfSaleItem(string name) => Name = name;

        public string Name { get; }
    }

    internal sealed class Order : IOrder
    {
        public DateTime OpenTime { get; } = DateTime.Now;
    }

    internal sealed class FileLog : ILog
    {
        private readonly string _path;

        internal FileLog(string path)
        {
            _path = path;
            Directory.CreateDirectory(Path.GetDirectoryName(path));
        }

        public void Info(string message) => Write("INFO", message);

        public void Warn(string message) => Write("WARN", message);

        public void Error(string message)
        {
            Write("ERROR", message);
            Console.Error.WriteLine("log error: " + message.Split('\n')[0]);
        }

        public void Error(string message, Exception exception) => Error(message + " " + exception);

        private void Write(string level, string message) =>
            File.AppendAllText(_path, $"{DateTime.Now:yyyy-MM-dd HH:mm:ss} {level} {message}{Environment.NewLine}");
    }
}
