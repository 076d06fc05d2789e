// One test a job of shared/JOBS.md, through VerifonePaymentPlugin as the host starts it, with the
// terminal stand-in and the SQLite-backed storage in a temporary folder.
using System;
using System.Globalization;
using System.IO;
using System.Threading;
using Brarovo.Front.Api.Data.View;
using Brarovo.Front.Api.Exceptions;
using Brarovo.Front.Api.VerifonePaymentPlugin.Properties;
using Brarovo.Front.Api.VerifonePaymentPlugin.Resources;
using Brarovo.Front.Api.VerifonePaymentPlugin.Service.Project;
using Brarovo.Front.Api.VerifonePaymentPlugin.Storages;
using Brarovo.Front.Api.VerifonePaymentPlugin.Storages.Models;
using Xunit;

namespace Brarovo.Front.Api.VerifonePaymentPlugin.Tests
{
    /// <summary>
    /// xUnit builds a new instance for each test and disposes it afterwards, so every test gets its
    /// own TestHost and nothing registered or recorded carries over through these fields.
    /// </summary>
    public sealed class JobTests : IDisposable
    {
        private readonly TestHost _host = new TestHost();

        public void Dispose() => _host.Dispose();

        /// <summary>
        /// Each payment gets a fresh transaction id, which is also the key Stored uses to read it
        /// back.
        /// </summary>
        private Guid Pay(decimal sum)
        {
            var transactionId = Guid.NewGuid();
            _host.PaymentProcessor.Pay(sum, _host, null, transactionId, _host, null, _host, _host, _host, _host);
            return transactionId;
        }

        /// <summary>
        /// The refund names the original payment only through transactionId; the Guid.Empty
        /// argument is passed as is.
        /// </summary>
        private void Return(Guid transactionId, decimal sum) =>
            _host.PaymentProcessor.ReturnPayment(sum, null, Guid.Empty, transactionId, _host, null, _host, _host, _host);

        /// <summary>
        /// A new Storage is built on each call, so the assertions read what the plugin wrote to the
        /// SQLite file.
        /// </summary>
        private Payment Stored(Guid transactionId) =>
            new Storage(new PluginContextWrapper()).GetPaymentByTransactionId(transactionId);

        [Fact]
        public void StartRegistersEverythingWithTheHostAndCreatesTheDatabase()
        {
            // The plugin starts in its constructor and stops on Dispose, so every assertion inside
            // the using block sees it running.
            using (new VerifonePaymentPlugin())
            {
                // Assert.Equal compares the sequences item by item, so this also fixes the order
                // in which the registrations reach the host.
                Assert.Equal(new[]
                {
                    "cheque task processor", "payment system VerifonePaymentPlugin", "button " + Resource.CopyReceiptByNumber,
                    "button " + Resource.ReportByCardType, "button " + Resource.ReportByReceipts, "button " + Resource.ReportCloseDay,
                    "button " + Resource.SummaryReport, "button " + Resource.CopyCloseDay, "culture handler"
                }, _host.Registered);
                Assert.Equal(new[] { Resource.PluginStartedSuccessfully + " VerifonePaymentPlugin" }, _host.Notifications);
                Assert.False(_host.ShutdownRequested);
                // The database file is created under the host's folder, in Data and then a folder
                // named after the plugin's namespace.
                Assert.True(File.Exists(Path.Combine(_host.Folder, "Data", "Brarovo.Front.Api.VerifonePaymentPlugin", "VerifonePaymentPlugin.sdf")));
            }
        }

        /// <summary>
        /// Each row breaks one setting; reason is the text the error is expected to carry after the
        /// plugin name.
        /// </summary>
        [Theory]
        [InlineData("IPAddress", "", "IPAddress.")]
        [InlineData("TimeoutMinutes", 0, "TimeOut.")]
        public void StartWithBadSettingsShowsTheErrorAndAsksToShutDown(string setting, object value, string reason)
        {
            Settings.Default[setting] = value;
            // Start fails inside the constructor, so the plugin is disposed at once; the test
            // expects an error, a log line, a shutdown request and no registrations left.
            new VerifonePaymentPlugin().Dispose();

            Assert.Equal(new[] { Resource.PluginFailedToStart + ". VerifonePaymentPlugin: " + reason }, _host.Errors);
            Assert.Contains(_host.Log, x => x.Contains("Plugin not started") && x.Contains(reason));
            Assert.True(_host.ShutdownRequested);
            Assert.Empty(_host.Registered);
        }

        [Fact]
        public void StopRemovesEveryRegistration()
        {
            // After a normal start and stop, the host holds no registrations at all.
            new VerifonePaymentPlugin().Dispose();

            Assert.Empty(_host.Registered);
        }

        [Fact]
        public void PayStoresThePaymentSavesCustomDataAndPrintsTheSlip()
        {
            using (new VerifonePaymentPlugin())
            {
                // Two payments are made so the test can check that each gets its own receipt
                // number.
                var first = Pay(12.34m);
                var second = Pay(5m);

                var payment = Stored(first);
                Assert.Equal("M0000001", payment.MerchantId);
                Assert.Equal(_host.OpenTime, payment.TimeToCreate);
                Assert.False(payment.Remove);
                Assert.NotEqual(payment.NumberReceipt, Stored(second).NumberReceipt);
                // CustomData[0] holds the JSON saved for the first payment, and its RRN must match
                // the stored TransactionCode.
                Assert.Contains("\"PaymentAmount\":12.34", _host.CustomData[0]);
                Assert.Contains("\"TransactionRrn\":\"" + payment.TransactionCode + "\"", _host.CustomData[0]);
                Assert.Contains("AMOUNT 12.34 980", _host.Printed);
                Assert.Contains("Please sign the slip", _host.Progress);
                // The sum reaches the terminal in hundredths: 12.34 becomes 1234.
                Assert.Contains("set amount = 1234\n  set currency = 980\n  set merchant_id = M0000001", _host.TerminalLog);

                // A zero sum is refused, and the refusal surfaces as PaymentActionFailedException
                // with the cancellation text.
                var failure = Assert.Throws<PaymentActionFailedException>(() => Pay(0m));
                Assert.Equal(Resource.OperationWasCanceled, failure.Message);
            }
        }

        [Fact]
        public void ReturnPaymentMarksThePaymentRemovedOnceAndRefusesUnknownOnes()
        {
            using (new VerifonePaymentPlugin())
            {
                var transactionId = Pay(7.5m);
                var payment = Stored(transactionId);

                // A successful return keeps the row but flags it Remove and stamps TimeToDelete;
                // CustomData[1] is the entry saved by the refund.
                Return(transactionId, 7.5m);

                var removed = Stored(transactionId);
                Assert.True(removed.Remove);
                Assert.NotNull(removed.TimeToDelete);
                Assert.Contains("REFUND", _host.CustomData[1]);
                Assert.Contains("REFUND", _host.Printed);
                // The refund identifies the payment to the terminal by its stored TransactionId
                // and NumberReceipt.
                Assert.Contains($"set trans_id = {payment.TransactionId}\n  set trans_receipt = {payment.NumberReceipt}", _host.TerminalLog);
                // A second return of the same payment and a return of an unknown one fail with
                // different messages; only the latter ends with a period.
                Assert.Equal(Resource.AlreadyBeenReturned,
                    Assert.Throws<PaymentActionFailedException>(() => Return(transactionId, 7.5m)).Message);
                Assert.Equal(Resource.CannotBeReturned + ".",
                    Assert.Throws<PaymentActionFailedException>(() => Return(Guid.NewGuid(), 1m)).Message);
            }
        }

        [Fact]
        public void CopyReceiptByNumberAsksTheNumberAndSendsItWithTheMacKey()
        {
            // These settings make the plugin send the MAC key with the request and work with
            // several terminals, each with its own merchant id.
            Settings.Default["UsePOS_MAC_KEY"] = true;
            Settings.Default["POS_MAC_KEY"] = "K-42";
            Settings.Default["UseMultiTerminalMerchantId"] = true;
            using (new VerifonePaymentPlugin())
            {
                // Queued answers are handed out in the order the plugin asks: the text goes to the
                // prompt during Pay, the number 1 to the receipt-number dialog.
                _host.Answers.Enqueue("Bar terminal");
                Pay(3m);
                _host.Answers.Enqueue(new NumberInputDialogResult(1));
                _host.Click(Resource.CopyReceiptByNumber);
                _host.Click(Resource.CopyReceiptByNumber);

                // The first terminal has no receipt 1: its failure is shown though the second prints it.
                Assert.Contains("127.0.0.2 CopyCloseDay\n  set trans_receipt = 1\n  set mac_key = K-42\n  codes: CANCEL", _host.TerminalLog);
                Assert.Contains("COM3 CopyCloseDay\n  set trans_receipt = 1\n  set mac_key = K-42\n  codes: OK", _host.TerminalLog);
                Assert.Equal(new[] { Resource.OperationWasCanceled, Resource.OperationWasCanceled }, _host.Popups);
            }
        }

        [Fact]
        public void CopyCloseDaySendsNoParametersAndShowsAFailure()
        {
            using (new VerifonePaymentPlugin())
            {
                // CopyCloseDay is tried before any close day and again after ReportCloseDay; only
                // one popup is expected.
                _host.Click(Resource.CopyCloseDay);
                _host.Click(Resource.ReportCloseDay);
                _host.Click(Resource.CopyCloseDay);

                Assert.Equal(new[] { Resource.OperationWasCanceled }, _host.Popups);
                Assert.Contains("127.0.0.1 CopyCloseDay\n  codes: OK", _host.TerminalLog);
            }
        }

        [Theory]
        [InlineData(nameof(Resource.SummaryReport), "1")]
        [InlineData(nameof(Resource.ReportByCardType), "2")]
        [InlineData(nameof(Resource.ReportByReceipts), "3")]
        public void PeriodicalReportsGoToEveryTerminalWithItsMerchantId(string button, string reportType)
        {
            Settings.Default["UseMultiTerminalMerchantId"] = true;
            using (new VerifonePaymentPlugin())
            {
                // The row holds the resource name, and ResourceManager turns it into the button
                // caption the host matches on.
                _host.Click(Resource.ResourceManager.GetString(button));

                // With several terminals, each terminal is sent the report code and its own
                // merchant id, M0000002 and M0000003.
                Assert.Contains($"127.0.0.2 REPORT_Periodical\n  set report = {reportType}\n  set merchant_id = M0000002\n  codes: OK", _host.TerminalLog);
                Assert.Contains($"COM3 REPORT_Periodical\n  set report = {reportType}\n  set merchant_id = M0000003\n  codes: OK", _host.TerminalLog);
                Assert.Empty(_host.Popups);
            }
        }

        [Fact]
        public void ReportCloseDaySendsTheCloseDayActionWithTheMerchantId()
        {
            using (new VerifonePaymentPlugin())
            {
                _host.Click(Resource.ReportCloseDay);

                Assert.Contains("127.0.0.1 REPORT_OfYearAccumulate\n  set merchant_id = M0000001\n  codes: OK", _host.TerminalLog);
                Assert.Empty(_host.Popups);
            }
        }

        [Fact]
        public void CultureChangeSetsThePushedPairOrTheHostTerminalSettings()
        {
            // The handler changes the thread's cultures, so both are saved here and restored in
            // finally, along with the defaults for new threads, to keep other tests unaffected.
            var culture = Thread.CurrentThread.CurrentCulture;
            var uiCulture = Thread.CurrentThread.CurrentUICulture;
            try
            {
                using (new VerifonePaymentPlugin())
                {
                    _host.CultureChanged.OnNext((new CultureInfo("de-DE"), new CultureInfo("fr-FR")));
                    Assert.Equal("de-DE", Thread.CurrentThread.CurrentCulture.Name);
                    Assert.Equal("fr-FR", Thread.CurrentThread.CurrentUICulture.Name);

                    // A null pair makes the plugin fall back to the host's terminal settings,
                    // which here give uk-UA and en-GB.
                    _host.CultureChanged.OnNext((null, null));
                    Assert.Equal("uk-UA", Thread.CurrentThread.CurrentCulture.Name);
                    Assert.Equal("en-GB", Thread.CurrentThread.CurrentUICulture.Name);
                }
            }
            finally
            {
                Thread.CurrentThread.CurrentCulture = culture;
                Thread.CurrentThread.CurrentUICulture = uiCulture;
                CultureInfo.DefaultThreadCurrentCulture = null;
                CultureInfo.DefaultThreadCurrentUICulture = null;
            }
        }
    }
}
