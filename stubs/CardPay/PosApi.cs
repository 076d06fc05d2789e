/*
 * Stand-in for the Verifone terminal driver CardPay (the real device can't be had here). PosApi
 * keeps the parameters set after posOpen, and on posSend works out a terminal reply from them:
 * purchases and refunds get receipt numbers, slips and an in-memory journal per connection;
 * reports, close day and copies are printed from that journal. Replies are queued as codes for
 * posReceive, their fields read with posGetAll. Every exchange is appended to the log file given
 * to posOpen. No socket or serial port is opened.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;

namespace CardPay
{
    public class Param
    {
        public string name;
        public string value;
    }

    public class Parameters : IEnumerable<Param>
    {
        private readonly List<Param> _items = new List<Param>();
        public void Add(string name, string value) { _items.Add(new Param { name = name, value = value }); }
        public IEnumerator<Param> GetEnumerator() { return _items.GetEnumerator(); }
        IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }
    }

    public class PosApi
    {
        public const string POS_AMOUNT = "amount";
        public const string POS_CURRENCY = "currency";
        public const string POS_MERCHANT_ID = "merchant_id";
        public const string POS_REPORT = "report";
        public const string POS_MAC_KEY = "mac_key";
        public const string POS_TRANS_ID = "trans_id";
        public const string POS_TRANS_RECEIPT = "trans_receipt";
        public const string POS_TRANS_CODE = "trans_code";
        public const string POS_TRANS_APPROVAL = "trans_approval";
        public const string POS_TRANS_ACTION = "trans_action";
        public const string POS_TRANS_MSGCODE = "trans_msgcode";

        public enum Action { actPurchaseReader, actRefundReader, CopyCloseDay, REPORT_Periodical, REPORT_OfYearAccumulate }

        public enum Response { ERROR = 0, OK = 1, CANCEL = 2, NO = 3, SIGNATURE = 4, PROGRESS = 5 }

        private class Txn { public int No; public bool Refund; public long Amount; public string Merchant, Sys; }

        private class Terminal
        {
            public int LastNo;
            public readonly List<Txn> Day = new List<Txn>();
            public readonly Dictionary<int, string> Slips = new Dictionary<int, string>();
            public string LastCloseDay;
        }

        private static readonly string[][] _cards =
        {
            new[] { "MASTERCARD", "555555******4444" },
            new[] { "VISA", "411111******1111" }
        };

        private readonly Dictionary<string, Terminal> _terminals = new Dictionary<string, Terminal>();
        private readonly Dictionary<string, string> _set = new Dictionary<string, string>();
        private readonly Queue<KeyValuePair<Response, Parameters>> _queue = new Queue<KeyValuePair<Response, Parameters>>();
        private string _connection, _logPath;
        private Parameters _current = new Parameters();

        public bool posOpen(string connection, string logPath)
        {
            var c = (connection ?? "").Trim();
            if (c.Length == 0 || c.Equals("COM", StringComparison.OrdinalIgnoreCase)) return false;
            _connection = c;
            _logPath = logPath;
            _set.Clear();
            _queue.Clear();
            _current = new Parameters();
            return true;
        }

        public bool posSet(string name, string value)
        {
            if (_connection == null) return false;
            _set[name ?? ""] = value ?? "";
            return true;
        }

        public bool posSend(Action action)
        {
            if (_connection == null) return false;
            Terminal t;
            if (!_terminals.TryGetValue(_connection, out t)) _terminals[_connection] = t = new Terminal();
            var now = DateTime.Now;
            var reply = new Parameters();
            var codes = new List<string>();
            var final = Work(action, t, now, reply);
            if (action == Action.actPurchaseReader || action == Action.actRefundReader)
            {
                var sign = final == Response.OK ? "Please sign the slip" : "Declined";
                codes.Add("PROGRESS (Insert or tap card)");
                _queue.Enqueue(Pair(Response.PROGRESS, "Insert or tap card"));
                codes.Add("SIGNATURE (" + sign + ")");
                _queue.Enqueue(Pair(Response.SIGNATURE, sign));
            }
            codes.Add(final.ToString());
            reply.Add("response", final.ToString());
            _queue.Enqueue(new KeyValuePair<Response, Parameters>(final, reply));
            Log(now, action, codes, reply);
            return true;
        }

        public virtual Response posReceive(int timeout)
        {
            if (_queue.Count == 0) { _current = new Parameters(); return Response.ERROR; }
            var next = _queue.Dequeue();
            _current = next.Value;
            return next.Key;
        }

        public virtual Parameters posGetAll()
        {
            return _current;
        }

        public bool posClose()
        {
            _connection = null;
            _set.Clear();
            _queue.Clear();
            return true;
        }

        private static KeyValuePair<Response, Parameters> Pair(Response code, string message)
        {
            var p = new Parameters();
            p.Add("response", code.ToString());
            p.Add("msg_body", message);
            return new KeyValuePair<Response, Parameters>(code, p);
        }

        private string Get(string name)
        {
            string v;
            return _set.TryGetValue(name, out v) ? Clean(v.Trim()) : "";
        }

        // Values go between quotes in the plug-in's hand-made JSON, so they may hold no " or \.
        private static string Clean(string s) { return s.Replace('"', '\'').Replace('\\', '/'); }

        private string TerminalId()
        {
            return "T" + new string(_connection.Where(char.IsLetterOrDigit).ToArray()).ToUpperInvariant();
        }

        private Response Work(Action action, Terminal t, DateTime now, Parameters r)
        {
            var merchant = Get(POS_MERCHANT_ID);
            var tid = TerminalId();
            var refund = action == Action.actRefundReader;
            r.Add("action_name", refund ? "REFUND" : action == Action.actPurchaseReader ? "PURCHASE" : action.ToString());
            r.Add("terminal_id", tid);
            r.Add("merchant_id", merchant);
            r.Add("date_time", now.ToString("yyyyMMddHHmmss", CultureInfo.InvariantCulture));
            var head = new List<string> { "TEST BANK", "TERMINAL " + tid, "MERCHANT " + merchant, now.ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture) };
            switch (action)
            {
                case Action.actPurchaseReader:
                case Action.actRefundReader:
                    return Payment(t, refund, merchant, tid, now, head, r);
                case Action.REPORT_Periodical:
                    var kind = Get(POS_REPORT);
                    if (kind != "1" && kind != "2" && kind != "3") return Cancel(r, "Unknown report type " + kind);
                    r.Add("print", Report(t, merchant, kind, head));
                    return Response.OK;
                case Action.REPORT_OfYearAccumulate:
                    var day = Report(t, merchant, "1", head) + Environment.NewLine
                              + string.Join(Environment.NewLine, Report(t, merchant, "2", new List<string>()), "DAY CLOSED");
                    t.Day.RemoveAll(x => Mine(x, merchant));
                    t.LastCloseDay = day;
                    r.Add("print", day);
                    return Response.OK;
                default: // CopyCloseDay
                    var no = Get(POS_TRANS_RECEIPT);
                    if (no.Length == 0)
                    {
                        if (t.LastCloseDay == null) return Cancel(r, "No day has been closed yet");
                        r.Add("print", "COPY" + Environment.NewLine + t.LastCloseDay);
                        return Response.OK;
                    }
                    decimal n;
                    string slip;
                    if (!decimal.TryParse(no, NumberStyles.Number, CultureInfo.InvariantCulture, out n) || n != decimal.Truncate(n)
                        || n < 1 || n > int.MaxValue || !t.Slips.TryGetValue((int)n, out slip))
                        return Cancel(r, "Receipt " + no + " not found");
                    r.Add("trans_rcpt", ((int)n).ToString(CultureInfo.InvariantCulture));
                    r.Add("print", "COPY" + Environment.NewLine + slip);
                    return Response.OK;
            }
        }

        private Response Payment(Terminal t, bool refund, string merchant, string tid, DateTime now, List<string> lines, Parameters r)
        {
            long amount;
            var amountText = Get(POS_AMOUNT);
            if (!long.TryParse(amountText, NumberStyles.None, CultureInfo.InvariantCulture, out amount) || amount <= 0)
                return Cancel(r, "Amount must be a positive whole number of minor units: " + amountText);
            if (refund)
                foreach (var need in new[] { POS_TRANS_ID, POS_TRANS_RECEIPT, POS_TRANS_CODE, POS_TRANS_APPROVAL })
                    if (Get(need).Length == 0) return Cancel(r, "Refund needs the original " + need);
            var currency = Get(POS_CURRENCY);
            var no = ++t.LastNo;
            var receipt = tid + "-" + no.ToString("D6");
            var hash = Hash(receipt + now.Ticks);
            var rrn = (hash % 1000000000000UL).ToString("D12");
            var approval = (hash / 1000000000000UL % 1000000UL).ToString("D6");
            var card = _cards[no % 2];
            r.Add("amount", amountText);
            r.Add("currency", currency);
            r.Add("trans_rcpt", no.ToString(CultureInfo.InvariantCulture));
            r.Add("receipt", receipt);
            r.Add("rrn", rrn);
            r.Add("approval", approval);
            r.Add("card_pan", card[1]);
            r.Add("payment_sys", card[0]);
            r.Add("bank_acquir", "TEST BANK");
            lines.Add(refund ? "REFUND" : "PURCHASE");
            lines.Add("RECEIPT NO " + no);
            lines.Add("TRANS ID " + receipt);
            if (refund) lines.Add("ORIGINAL " + Get(POS_TRANS_ID) + " NO " + Get(POS_TRANS_RECEIPT));
            lines.Add("CARD " + card[0] + " " + card[1]);
            lines.Add("AMOUNT " + Money(amount) + " " + currency);
            lines.Add("APPROVAL " + approval);
            lines.Add("RRN " + rrn);
            lines.Add("APPROVED");
            var slip = string.Join(Environment.NewLine, lines);
            r.Add("print", slip);
            t.Slips[no] = slip;
            t.Day.Add(new Txn { No = no, Refund = refund, Amount = amount, Merchant = merchant, Sys = card[0] });
            return Response.OK;
        }

        private static Response Cancel(Parameters r, string reason)
        {
            r.Add("msg_body", Clean(reason));
            return Response.CANCEL;
        }

        private static bool Mine(Txn x, string merchant) { return merchant.Length == 0 || x.Merchant == merchant; }

        private static string Report(Terminal t, string merchant, string kind, List<string> lines)
        {
            var txns = t.Day.Where(x => Mine(x, merchant)).ToList();
            if (kind == "1")
            {
                lines.Add("SUMMARY REPORT");
                lines.Add(Totals("PURCHASES", txns.Where(x => !x.Refund)));
                lines.Add(Totals("REFUNDS", txns.Where(x => x.Refund)));
                lines.Add("NET " + Money(txns.Sum(x => x.Refund ? -x.Amount : x.Amount)));
            }
            else if (kind == "2")
            {
                lines.Add("REPORT BY CARD TYPE");
                foreach (var g in txns.GroupBy(x => x.Sys).OrderBy(g => g.Key))
                {
                    lines.Add(g.Key);
                    lines.Add(" " + Totals("PURCHASES", g.Where(x => !x.Refund)));
                    lines.Add(" " + Totals("REFUNDS", g.Where(x => x.Refund)));
                }
            }
            else
            {
                lines.Add("REPORT BY RECEIPTS");
                foreach (var x in txns)
                    lines.Add(x.No.ToString("D6") + " " + (x.Refund ? "REFUND" : "PURCHASE") + " " + x.Sys + " " + Money(x.Amount));
            }
            if (txns.Count == 0 && kind != "1") lines.Add("NO TRANSACTIONS");
            return string.Join(Environment.NewLine, lines);
        }

        private static string Totals(string label, IEnumerable<Txn> txns)
        {
            var list = txns.ToList();
            return label + " " + list.Count + " " + Money(list.Sum(x => x.Amount));
        }

        private static string Money(long minor) { return (minor / 100m).ToString("0.00", CultureInfo.InvariantCulture); }

        private static ulong Hash(string s)
        {
            ulong h = 14695981039346656037UL; // FNV-1a
            foreach (var ch in s) { h ^= ch; h *= 1099511628211UL; }
            return h;
        }

        private void Log(DateTime now, Action action, List<string> codes, Parameters reply)
        {
            if (string.IsNullOrWhiteSpace(_logPath)) return;
            var sb = new StringBuilder();
            sb.AppendLine("[" + now.ToString("yyyy-MM-dd HH:mm:ss.fff", CultureInfo.InvariantCulture) + "] " + _connection + " " + action);
            foreach (var p in _set) sb.AppendLine("  set " + p.Key + " = " + p.Value);
            sb.AppendLine("  codes: " + string.Join(", ", codes));
            foreach (var p in reply)
                if (p.name == "print") sb.AppendLine("  print:").AppendLine("    " + p.value.Replace(Environment.NewLine, Environment.NewLine + "    "));
                else sb.AppendLine("  " + p.name + " = " + p.value);
            var dir = Path.GetDirectoryName(Path.GetFullPath(_logPath));
            if (!string.IsNullOrEmpty(dir)) Directory.CreateDirectory(dir);
            File.AppendAllText(_logPath, sb.ToString());
        }
    }
}
