/*
 * Wraps one reply from the card terminal. Almost every field arrives as a string under the
 * terminal's snake_case JSON names. A Result is built either by Newtonsoft.Json through the
 * private [JsonConstructor] constructor or directly with CreateNew. SaveCustomData copies the
 * fields worth keeping into a PaymentCard and stores it as JSON in the payment data context.
 * GetReceiptSlipToPrint turns the Print text into a ReceiptSlip that has one XML element per line.
 * Neither method changes the instance, so both can be called on the same reply in either order.
 */
using System;
using System.Linq;
using static CardPay.PosApi;
using Newtonsoft.Json;
using Brarovo.Front.Api.Data.Cheques;
using Brarovo.Front.Api.VerifonePaymentPlugin.Extensions;

namespace Brarovo.Front.Api.VerifonePaymentPlugin.Models
{
    /// <summary>
    /// Результат выполнения модуля
    /// </summary>
    /// <remarks>
    /// Модель является оберной оригинального класса ApiResult
    /// </remarks>
    internal class Result
    {
        /// <summary>
        /// The form feed character, removed from every slip line before the line goes into the slip
        /// document.
        /// </summary>
        private const string _errorCharPrint = "\f";

        /// <summary>
        /// This is nullable, so a reply without a response field leaves it null instead of a
        /// default value.
        /// </summary>
        [JsonProperty(PropertyName = "response")]
        public Response? Response { get; private set; }

        /// <summary>
        /// Сумма операции транзакции.
        /// </summary>
        [JsonProperty(PropertyName = "amount")]
        public string Amount { get; private set; }

        /// <summary>
        /// Код валюты.
        ///980 UAH
        ///643	RUB
        ///860	UZS
        ///795	TMT
        ///810	RUR
        ///840 USD
        ///978 EUR
        ///949 TRY
        ///933 BYN
        /// </summary>
        [JsonProperty(PropertyName = "currency")]
        public string Currency { get; private set; }

        /// <summary>
        /// Слип чек.
        /// </summary>
        [JsonProperty(PropertyName = "receipt")]
        public string Receipt { get; private set; }

        /// <summary>
        /// Слип. Сводная часть транзакции (константные данные) Содержимое слипа зависит от конфигурации устройства
        /// </summary>
        [JsonProperty(PropertyName = "trans_rcpt")]
        public string TransRcpt { get; private set; }

        /// <summary>
        /// SaveCustomData copies this into PaymentCard.TransactionRrn.
        /// </summary>
        [JsonProperty(PropertyName = "rrn")]
        public string Rrn { get; private set; }

        //Код авторизации Код авторизации, полученный от процессинга.

        [JsonProperty(PropertyName = "approval")]
        public string Approval { get; private set; }

        /// <summary>
        /// Текущая дата/время
        /// Формат:  YYYYMMDDHHMMSS
        /// </summary>
        [JsonProperty(PropertyName = "date_time")]
        public string DateTime { get; private set; }

        /// <summary>
        /// Номер карты, служебное имя карты и МПС
        /// ХХХХ531111XXXXXXXX - Показываются последние 4 символа, после 531111 и перед последними 4 символами будут скрыты. Например 1111234567890118
        /// УКРСИББАНК УКРСИББАНК УКРСИББАНК - Служебное имя Карты или ИИН получателя последнего доп.транзакции
        /// VISA 4 VISA 4 VISA - МПС или код последней доп.транзакции
        /// </summary>
        [JsonProperty(PropertyName = "card_pan")]
        public string CardPan { get; private set; }

        /// <summary>
        /// Используется только для Mag-read.
        /// Экспирацонный период в карте.
        /// </summary>
        [JsonProperty(PropertyName = "card_exp")]
        public string CardExp { get; private set; }

        /// <summary>
        /// Используется только для Mag-read. 
        /// Имя на карте.
        /// Если использовалась карта юр.лица - имя эмитента 
        /// </summary>
        [JsonProperty(PropertyName = "card_holder")]
        public string CardHolder { get; private set; }

        /// <summary>
        /// 1 – полная авторизация
        /// 2 – авторизация с частичной суммой.
        /// 4 – предварительная авторизация (отложенный платеж) 
        /// 8 – отсроченная авторизация 
        /// </summary>
        [JsonProperty(PropertyName = "part_apprvl")]
        public string PartApprvl { get; private set; }

        /// <summary>
        /// Служебный тип карты.
        /// Возможные варианты:
        ///1 - Product (Физический пластик)
        ///2 - Virtual (Виртуальная карта)
        /// </summary>
        [JsonProperty(PropertyName = "card_type")]
        public string CardType { get; private set; }

        /// <summary>
        /// SaveCustomData copies this into PaymentCard.PaymentSystem.
        /// </summary>
        [JsonProperty(PropertyName = "payment_sys")]
        public string PaymentSys { get; private set; }

        /// <summary>
        /// Используется только для CR999 карт.
        /// Идентификационный номер эмитента
        /// </summary>
        [JsonProperty(PropertyName = "merchant_id")]
        public string MerchantId { get; private set; }

        /// <summary>
        /// Используется только для CR999 карт. 
        /// Идентификационный номер эмитента
        /// Имеет значение только для карт CR999, возможно использование условно передать MerchID. 
        /// </summary>
        [JsonProperty(PropertyName = "terminal_id")]
        public string TerminalId { get; private set; }

        /// <summary>
        /// Версия BelPOS
        /// </summary>
        [JsonProperty(PropertyName = "soft_ver")]
        public string SoftVer { get; private set; }

        /// <summary>
        /// Имя платежной системы или идентификационный номер эквайера
        /// </summary>
        [JsonProperty(PropertyName = "bank_acquir")]
        public string BankAcquir { get; private set; }

        /// <summary>
        /// Действие (transaction)
        /// </summary>
        [JsonProperty(PropertyName = "action_name")]
        public string ActionName { get; private set; }
        [JsonProperty(PropertyName = "client_check")]
        public string ClientCheck { get; private set; }

        /// <summary>
        /// Слип. Финансовая часть транзакции (динамические данные о транзакции) Содержимое слипа зависит от конфигурации устройства
        /// </summary>
        [JsonProperty(PropertyName = "print")]
        public string Print { get; private set; }
        [JsonProperty(PropertyName = "msg_sid")]
        public string MsgSid { get; private set; }
        [JsonProperty(PropertyName = "msg_break")]
        public string MsgBreak { get; private set; }
        [JsonProperty(PropertyName = "msg_body")]
        public string MsgBody { get; private set; }
        [JsonProperty(PropertyName = "msg_title")]
        public string MsgTitle { get; private set; }
        [JsonProperty(PropertyName = "ctls_info")]
        public string CtlsInfo { get; private set; }
        [JsonProperty(PropertyName = "emv_aid")]
        public string EmvAid { get; private set; }
        [JsonProperty(PropertyName = "status")]
        public string Status { get; private set; }
        [JsonProperty(PropertyName = "status_code")]
        public string StatusCode { get; private set; }
        [JsonProperty(PropertyName = "host_code")]
        public string HostCode { get; private set; }
        [JsonProperty(PropertyName = "day_data")]
        public string DayData { get; private set; }

        /// <summary>
        /// Newtonsoft.Json uses this private constructor when it reads a terminal reply. Each
        /// argument is stored as given, with no conversion or checks, so absent fields stay null.
        /// </summary>
        [JsonConstructor]
        private Result(
            Response? response,
            string amount,
            string currency,
            string receipt,
            string transRcpt,
            string rrn,
            string approval,
            string dateTime,
            string cardPan,
            string cardExp,
            string cardHolder,
            string partApprvl,
            string cardType,
            string paymentSys,
            string merchantId,
            string terminalId,
            string softVer,
            string bankAcquir,
            string actionName,
            string clientCheck,
            string print,
            string msgSid,
            string msgBreak,
            string msgBody,
            string msgTitle,
            string ctlsInfo,
            string emvAid,
            string status,
            string statusCode,
            string hostCode,
            string dayData)
        {
            ClientCheck = clientCheck;
            PartApprvl = partApprvl;
            CardHolder = cardHolder;
            PaymentSys = paymentSys;
            MerchantId = merchantId;
            TerminalId = terminalId;
            BankAcquir = bankAcquir;
            ActionName = actionName;
            StatusCode = statusCode;
            TransRcpt = transRcpt;
            HostCode = hostCode;
            Currency = currency;
            Approval = approval;
            Response = response;
            DateTime = dateTime;
            CtlsInfo = ctlsInfo;
            CardType = cardType;
            MsgBreak = msgBreak;
            MsgTitle = msgTitle;
            Receipt = receipt;
            CardPan = cardPan;
            CardExp = cardExp;
            SoftVer = softVer;
            MsgBody = msgBody;
            DayData = dayData;
            MsgSid = msgSid;
            Amount = amount;
            EmvAid = emvAid;
            Status = status;
            Print = print;
            Rrn = rrn;
        }

        /// <summary>
        /// Builds a Result from values already known rather than from JSON, with the same argument
        /// order as the constructor. All parameters except response are positional strings, so two
        /// swapped arguments still compile without any warning.
        /// </summary>
        internal static Result CreateNew(Response? response,
            string amount,
            string currency,
            string receipt,
            string transRcpt,
            string rrn,
            string approval,
            string dateTime,
            string cardPan,
            string cardExp,
            string cardHolder,
            string partApprvl,
            string cardType,
            string paymentSys,
            string merchantId,
            string terminalId,
            string softVer,
            string bankAcquir,
            string actionName,
            string clientCheck,
            string print,
            string msgSid,
            string msgBreak,
            string msgBody,
            string msgTitle,
            string ctlsInfo,
            string emvAid,
            string status,
            string statusCode,
            string hostCode,
            string dayData)
        {
            return new Result(
                response,
                amount,
                currency,
                receipt,
                transRcpt,
                rrn,
                approval,
                dateTime,
                cardPan,
                cardExp,
                cardHolder,
                partApprvl,
                cardType,
                paymentSys,
                merchantId,
                terminalId,
                softVer,
                bankAcquir,
                actionName,
                clientCheck,
                print,
                msgSid,
                msgBreak,
                msgBody,
                msgTitle,
                ctlsInfo,
                emvAid,
                status,
                statusCode,
                hostCode,
                dayData);
        }

        /// <summary>
        /// Stores the card details of this reply with the current payment. It converts the amount
        /// from minor units, copies the selected fields into a PaymentCard, and passes the JSON
        /// text to context.SetCustomData.
        /// </summary>
        internal void SaveCustomData(IPaymentDataContext context, ILog log)
        {
            log.DebugInfo("Start");
            // Stays zero when Amount is null, empty or not an integer, so a failed parse still
            // saves a record with amount 0.
            decimal paymentAmount = default(decimal);
            // Amount holds minor currency units as an integer string. For example, "12345" parses
            // to 12345 and becomes 123.45. A value outside the int range also fails to parse and
            // leaves zero.
            if (int.TryParse(Amount, out var intPaymentAmount))
            {
                // Dividing by the decimal literal 100m keeps the fractional part, which integer
                // division would drop.
                paymentAmount = intPaymentAmount / 100m;
            }

            // Commission is always saved as 0. The other fields copy acquirer, terminal, action
            // name, card number, payment system, approval code and RRN one to one.
            PaymentCard cardPaymentAdditionalData = PaymentCard.Create(paymentAmount
                , BankAcquir, TerminalId, 0, ActionName, CardPan, PaymentSys, Approval, Rrn);

            // Uses the default Newtonsoft.Json settings, and the JSON names come from the
            // PaymentCard attributes.
            // With a null context nothing is stored, but the method still logs the record as
            // finished.
            context?.SetCustomData(JsonConvert.SerializeObject(cardPaymentAdditionalData));
            log.FinishMethod($"{nameof(cardPaymentAdditionalData)} is", cardPaymentAdditionalData);
        }
        
        /// <summary>
        /// Builds a ReceiptSlip whose Doc is a doc element holding one left element for each
        /// non-empty line of Print.
        /// </summary>
        internal ReceiptSlip GetReceiptSlipToPrint()
        {
            // With no slip text it returns a new ReceiptSlip and does not set Doc.
            if (Print == null)
            {
                return new ReceiptSlip();
            }

            // Splits on both Environment.NewLine and a bare newline, so either line ending works.
            // RemoveEmptyEntries drops blank lines: "A\r\n\r\nB\nC" gives A, B and C.
            var lines = Print.Split(new[] {Environment.NewLine, "\n"}, StringSplitOptions.RemoveEmptyEntries).ToList();
            for (int i = 0; i < lines.Count; i++)
            {
                // Form feeds are removed after the split, so a line made only of form feeds still
                // becomes an empty left element instead of being dropped.
                lines[i] = lines[i].Replace(_errorCharPrint, string.Empty);
            }

            var doc = new System.Xml.Linq.XElement("doc");

            foreach (var line in lines)
            {
                // Each line becomes the text of its own left element, in the original order.
                // XElement escapes XML special characters in the value.
                doc.Add(new System.Xml.Linq.XElement("left")
                {
                    Value = line
                });
            }

            return new ReceiptSlip { Doc = doc };
        }
    }
}
