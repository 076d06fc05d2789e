// The rules, branches and error paths the jobs rest on, related cases grouped.
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using CardPay;
using Brarovo.Front.Api.Exceptions;
using Brarovo.Front.Api.UI;
using Brarovo.Front.Api.VerifonePaymentPlugin.Extensions;
using Brarovo.Front.Api.VerifonePaymentPlugin.Interfaces;
using Brarovo.Front.Api.VerifonePaymentPlugin.Models;
using Brarovo.Front.Api.VerifonePaymentPlugin.Properties;
using Brarovo.Front.Api.VerifonePaymentPlugin.Resources;
using Brarovo.Front.Api.VerifonePaymentPlugin.Service.Project;
using Brarovo.Front.Api.VerifonePaymentPlugin.Service.Project.PosnetAPI;
using Microsoft.Extensions.DependencyInjection;
using Xunit;
using static CardPay.PosApi;

namespace Brarovo.Front.Api.VerifonePaymentPlugin.Tests
{
    public sealed class RuleTests : IDisposable
    {
        /// <summary>
        /// xUnit creates a new RuleTests instance for each test, so each test gets its own host,
        /// temporary folder and PluginContext, and Dispose reloads the settings the test changed.
        /// </summary>
        private readonly TestHost _host = new TestHost();

        public void Dispose() => _host.Dispose();

        /// <summary>
        /// Replaces the stored merchant list and turns on multi-terminal mode. The change stays in
        /// Settings.Default until a Reload, so later steps in the same test see it. Calling it with
        /// no entries stores an empty list.
        /// </summary>
        private static void MerchantIds(params string[] entries)
        {
            var ids = new StringCollection();
            ids.AddRange(entries);
            Settings.Default["MerchantIds"] = ids;
            Settings.Default["UseMultiTerminalMerchantId"] = true;
        }

        /// <summary>
        /// Builds one JSON merchant entry with Ethernet on and a fixed connection. Only the cash
        /// register, merchant id and terminal name vary, and the values are inserted without JSON
        /// escaping.
        /// </summary>
        private static string Entry(string cashRegister, string merchantId, string terminal) =>
            $"{{\"CashRegisterName\":\"{cashRegister}\",\"MerchantId\":\"{merchantId}\",\"UseEthernetConnection\":true,\"IpOrCOMConnection\":\"127.0.0.9\",\"TerminalName\":\"{terminal}\"}}";

        /// <summary>
        /// The boolean result is discarded; the test only compares the error text, where an empty
        /// string means every check passed.
        /// </summary>
        private static string IsValidConfig()
        {
            new Validate(new PluginContextWrapper(), new SettingsProvider()).IsValidConfig(out var error);
            return error;
        }

        /// <summary>
        /// Each step adds a failing setting without undoing the earlier one. After the empty IP and
        /// the zero timeout, the reported error is "TimeOut", so a later failing check replaces an
        /// earlier one. Reload restores the defaults before each new case.
        /// </summary>
        [Fact]
        public void ValidateReportsTheLastFailingCheck()
        {
            Assert.Equal("", IsValidConfig());
            Settings.Default["IPAddress"] = "";
            Assert.Equal("IPAddress", IsValidConfig());
            Settings.Default["TimeoutMinutes"] = 0;
            Assert.Equal("TimeOut", IsValidConfig());
            Settings.Default.Reload();
            Settings.Default["UseEthernetConnection"] = false;
            Settings.Default["COM"] = "";
            Assert.Equal("COM", IsValidConfig());
            Settings.Default.Reload();
            // An empty list with multi-terminal mode on is reported as an unreadable merchant
            // list, not as a valid configuration.
            MerchantIds();
            Assert.Equal(Resource.UnableToGetMerchantList, IsValidConfig());
        }

        [Fact]
        public void SettingsProviderBuildsSingleAndMultiTerminalMerchants()
        {
            // Built from the default single-terminal settings: one merchant, using Ethernet and
            // the IP address. Turning Ethernet off makes the connection value the COM setting
            // instead.
            var single = new SettingsProvider().GetMerchantSettings().Single();
            Assert.Equal(("DefaultCashRegisterName", "M0000001", true, "127.0.0.1"),
                (single.CashRegisterName, single.MerchantId, single.UseEthernetConnection, single.IpOrCOMConnection));
            Settings.Default["UseEthernetConnection"] = false;
            Assert.Equal("1", new SettingsProvider().GetMerchantSettings().Single().IpOrCOMConnection);

            Settings.Default["UseMultiTerminalMerchantId"] = true;
            // Multi-terminal mode with the default stored list gives two terminals in stored
            // order.
            Assert.Equal(new[] { "Hall terminal", "Bar terminal" }, new SettingsProvider().GetMerchantSettings().Select(x => x.TerminalName));

            // The second entry is truncated JSON. ToList enumerates the whole sequence, so the
            // failure surfaces inside the Throws lambda even if the sequence is produced lazily.
            MerchantIds(Entry("FrontDesk", "M1", "Hall"), "{\"CashRegisterName\":");
            var failure = Assert.Throws<PluginSettingsException>(() => new SettingsProvider().GetMerchantSettings().ToList());
            Assert.Equal(Resource.MerchantSettingsCouldNotBeCreated, failure.Message);
        }

        /// <summary>
        /// Stands in for the terminal API. It records the merchant id of every call in order, so
        /// tests can see which merchants were used and how often.
        /// </summary>
        private sealed class FakeApi : IVerifoneAPI
        {
            internal readonly List<string> MerchantIds = new List<string>();

            public bool Action(Dictionary<string, string> posSetParameters, MerchantSettings merchantSettings, PosApi.Action posApiAction,
                IViewManager viewManager, out Result result, out string error)
            {
                MerchantIds.Add(posSetParameters[POS_MERCHANT_ID]);
                // Throws only on the first recorded call, and only for the periodical report, so a
                // loop over terminals has exactly one failing terminal.
                if (MerchantIds.Count == 1 && posApiAction == PosApi.Action.REPORT_Periodical)
                    throw new InvalidOperationException("terminal fault");
                result = null;
                error = string.Empty;
                return true;
            }
        }

        /// <summary>
        /// Answers are queued on _host, which serves as the view manager that shows the chooser.
        /// The point of sale is a second host whose Name is the given cash register, and
        /// constructing it also reinitializes PluginContext with that host.
        /// </summary>
        private string PayThrough(string pointOfSale, params string[] answers)
        {
            var api = new FakeApi();
            foreach (var answer in answers)
                _host.Answers.Enqueue(answer);
            new PaymentManager(api, new SettingsProvider(), new PluginContextWrapper())
                .Pay(1m, PosApi.Action.actPurchaseReader, _host, new TestHost(pointOfSale), out _, out _);
            // Single() also asserts that the payment reached the terminal API exactly once.
            return api.MerchantIds.Single();
        }

        [Fact]
        public void PaymentManagerChoosesTheMerchantOfThePointOfSale()
        {
            // Without multi-terminal mode, the default merchant is used whatever the point of sale
            // is called.
            Assert.Equal("M0000001", PayThrough("AnyName"));
            MerchantIds(Entry("FrontDesk", "M1", "Hall"), Entry("FrontDesk", "M2", "Bar"), Entry("Terrace", "M3", "Garden"));
            // Terrace has one entry, so it is chosen without consuming any answer.
            Assert.Equal("M3", PayThrough("Terrace"));
            // FrontDesk has two entries. The chooser matches the queued answer "Bar" against item
            // text, so the terminal name picks M2.
            Assert.Equal("M2", PayThrough("FrontDesk", "Bar"));
            // With no queued answer the chooser returns null, and the payment is reported as
            // cancelled.
            Assert.Equal(Resource.TheTransactionWasCancelled,
                Assert.Throws<PaymentActionFailedException>(() => PayThrough("FrontDesk")).Message);
            // A cash register with no entry fails with a message that names it.
            Assert.Contains("Cash register name Cellar.",
                Assert.Throws<PaymentActionFailedException>(() => PayThrough("Cellar")).Message);
        }

        /// <summary>
        /// With two terminals, the first throws. The second is still called, the overall result is
        /// false, and the exception message becomes the error.
        /// </summary>
        [Fact]
        public void ReportManagerGoesOnToTheNextTerminalAfterOneThrows()
        {
            Settings.Default["UseMultiTerminalMerchantId"] = true;
            var api = new FakeApi();

            Assert.False(new ReportManager(api, new PluginContextWrapper(), new SettingsProvider()).SummaryReport(out _, out var error));
            Assert.Equal(new[] { "M0000002", "M0000003" }, api.MerchantIds);
            Assert.Equal("terminal fault", error);
        }

        /// <summary>The terminal stand-in, with its replies scripted where no input can give them.</summary>
        private sealed class ScriptedPosApi : PosApi
        {
            /// <summary>
            /// Each reply pairs a response with its parameters and is consumed by exactly one
            /// posReceive call. Queue.Dequeue throws InvalidOperationException when the script runs
            /// out.
            /// </summary>
            private readonly Queue<(Response, Parameters)> _replies = new Queue<(Response, Parameters)>();
            /// <summary>
            /// Holds the parameters of the reply last received, so posGetAll reflects only the
            /// latest response.
            /// </summary>
            private Parameters _current;
            /// <summary>
            /// Records the timeout argument of the most recent posReceive call.
            /// </summary>
            internal int Timeout;

            /// <summary>
            /// Fields alternate name and value, for example ("rrn", "555") gives one parameter. An
            /// odd count makes fields[i + 1] go out of range.
            /// </summary>
            internal ScriptedPosApi Reply(Response response, params string[] fields)
            {
                var parameters = new Parameters();
                for (var i = 0; i < fields.Length; i += 2)
                    parameters.Add(fields[i], fields[i + 1]);
                _replies.Enqueue((response, parameters));
                return this;
            }

            public override Response posReceive(int timeout)
            {
                Response response;
                Timeout = timeout;
                (response, _current) = _replies.Dequeue();
                return response;
            }

            public override Parameters posGetAll() => _current;
        }

        /// <summary>
        /// Sends a purchase of amount "100" for one FrontDesk merchant over Ethernet. Only the
        /// PosApi and the connection string vary between cases.
        /// </summary>
        private bool Exchange(PosApi posApi, string connection, out Result result, out string error) =>
            new VerifoneAPI(posApi, new SettingsProvider(), new PluginContextWrapper()).Action(new Dictionary<string, string> { ["amount"] = "100" },
                MerchantSettings.Create("FrontDesk", "M1", true, connection), PosApi.Action.actPurchaseReader, _host, out result, out error);

        [Fact]
        public void VerifoneApiFollowsTheTerminalReplies()
        {
            // An empty connection fails before any reply is read, and the error ends with " .".
            Assert.False(Exchange(new PosApi(), "", out _, out var error));
            Assert.Equal(Resource.UnableToOpenConnection + " .", error);
            Assert.False(Exchange(null, "127.0.0.1", out _, out error));
            Assert.Equal(Resource.UnableToOpenAConnection, error);

            // PROGRESS and SIGNATURE replies keep the exchange going, and the final OK supplies
            // the result. Only the signature's msg_body reaches the progress bar, and 3000 is the
            // timeout the last receive was called with.
            var terminal = new ScriptedPosApi().Reply(Response.PROGRESS).Reply(Response.SIGNATURE, "msg_body", "Sign here")
                .Reply(Response.OK, "rrn", "555");
            Assert.True(Exchange(terminal, "127.0.0.1", out var result, out _));
            Assert.Equal("555", result.Rrn);
            Assert.Equal(3000, terminal.Timeout);
            Assert.Equal(new[] { "Sign here" }, _host.Progress);

            // A CANCEL reply still fills in the result, so its message body is available alongside
            // the error.
            Assert.False(Exchange(new ScriptedPosApi().Reply(Response.CANCEL, "msg_body", "Declined"), "127.0.0.1", out result, out error));
            Assert.Equal((Resource.OperationWasCanceled, "Declined"), (error, result.MsgBody));

            // After NO, the following ERROR reply ends the exchange with the zero-response-code
            // message.
            Assert.False(Exchange(new ScriptedPosApi().Reply(Response.NO).Reply(Response.ERROR), "127.0.0.1", out _, out error));
            Assert.Equal("ERROR: " + Resource.ZeroResponseCode + "!", error);

            // A response value outside the scripted kinds is reported as an identifier error.
            Assert.False(Exchange(new ScriptedPosApi().Reply((Response)(-7)), "127.0.0.1", out _, out error));
            Assert.Equal(Resource.IDENTIFIER_ERROR, error);
        }

        [Fact]
        public void PayWithAReplyMissingItsReceiptFieldsFailsAndStoresNothing()
        {
            var services = DependencyInjection.ConfigureService();
            // Registering the scripted terminal as the PosApi singleton makes the resolved
            // processor talk to it. The reply carries amount, rrn and approval but no print field.
            services.AddSingleton<PosApi>(new ScriptedPosApi().Reply(Response.OK, "amount", "100", "rrn", "1", "approval", "2"));
            var transactionId = Guid.NewGuid();

            var failure = Assert.Throws<PaymentActionFailedException>(() => services.BuildServiceProvider().GetRequiredService<IPaymentProcessor>()
                .Pay(1m, _host, null, transactionId, _host, null, _host, _host, _host, _host));

            Assert.Equal(Resource.NoReceiptWasReceivedFromTerminal, failure.Message);
            // The failed payment leaves no stored record under its transaction id.
            Assert.Null(new Storages.Storage(new PluginContextWrapper()).GetPaymentByTransactionId(transactionId));
        }

        [Fact]
        public void TryParseJsonRejectsBlankMalformedAndNullText()
        {
            // Whitespace, truncated JSON and the literal null each fail with a different error
            // text.
            Assert.False(" ".TryParseJson(out Result _, out var error));
            Assert.Equal(Resource.SterilizeEmptyParameters, error);
            Assert.False("{\"rrn\": ".TryParseJson(out Result _, out error));
            Assert.StartsWith("JSON Error: ", error);
            Assert.False("null".TryParseJson(out Result _, out error));
            Assert.Equal("Error: Null DeserializeObject", error);
        }

        /// <summary>
        /// Ignores the parse error; the helper is only used with text the tests expect to parse.
        /// </summary>
        private static Result Reply(string json)
        {
            json.TryParseJson(out Result result, out _);
            return result;
        }

        [Fact]
        public void ReceiptSlipKeepsOneElementPerLineWithoutFormFeeds()
        {
            // Turns Environment.NewLine into JSON escapes, so the parsed print text contains the
            // platform's real line break twice after "A".
            var nl = Environment.NewLine.Replace("\r", "\\r").Replace("\n", "\\n");
            var slip = Reply("{\"print\": \"A" + nl + nl + "B\\nC\\f\\n\\f\"}").GetReceiptSlipToPrint();

            // The doubled break after A yields no empty element, form feeds are dropped, and the
            // final line holding only a form feed leaves one empty element.
            Assert.Equal(new[] { "A", "B", "C", "" }, slip.Doc.Elements("left").Select(x => x.Value));
            // A reply without a print field gives a slip whose Doc is null.
            Assert.Null(Reply("{\"rrn\": \"1\"}").GetReceiptSlipToPrint().Doc);
        }

        [Fact]
        public void SaveCustomDataConvertsMinorUnitsAndKeepsZeroForABadAmount()
        {
            Reply("{\"amount\": \"12345\", \"rrn\": \"77\"}").SaveCustomData(_host, _host);
            Reply("{\"amount\": \"12.5\"}").SaveCustomData(_host, _host);

            // "12345" is read as minor units, giving 123.45. "12.5" is not accepted, so the second
            // record keeps an amount of 0.0.
            Assert.Contains("\"PaymentAmount\":123.45", _host.CustomData[0]);
            Assert.Contains("\"TransactionRrn\":\"77\"", _host.CustomData[0]);
            Assert.Contains("\"PaymentAmount\":0.0", _host.CustomData[1]);
        }
    }
}
