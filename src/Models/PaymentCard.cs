/*
 * Holds the card payment details kept with a receipt. Result.SaveCustomData fills one through
 * Create and serializes it to JSON for the payment's custom data. The private [JsonConstructor]
 * constructor lets Newtonsoft.Json rebuild it from that stored text. Every value is set once at
 * construction and cannot change afterwards.
 */
using Newtonsoft.Json;

namespace Brarovo.Front.Api.VerifonePaymentPlugin.Models
{
    /// <inheritdoc />
    /// <summary>
    /// Модель даных о платеже для сохранения в чеке.
    /// </summary>
    /// <remarks>
    /// В эту модель переносятся данные, которые будут сохраняться в базе данных.
    /// Модель сериализуется и сохраняется в AdditionalData
    /// </remarks>
    internal class PaymentCard
    {
        /// <summary>
        /// [JsonProperty] makes Newtonsoft.Json include these internal properties and write them
        /// through their private setters. The stored JSON names come from the attribute, so a
        /// property can be renamed safely only if its attribute name stays the same.
        /// </summary>
        [JsonProperty("PaymentAmount")]
        internal decimal PaymentAmount { get; private set;}
        
        [JsonProperty("AcquirerId")]
        internal string AcquirerId { get; private set; }

        [JsonProperty("TerminalId")]
        internal string TerminalId { get; private set; }

        [JsonProperty("CommissionAmount")]
        internal double CommissionAmount { get; private set; }

        [JsonProperty("OperationName")]
        internal string OperationName { get; private set; }

        [JsonProperty("CardNumber")]
        internal string CardNumber { get; private set; }

        [JsonProperty("PaymentSystem")]
        internal string PaymentSystem { get; private set; }

        [JsonProperty("AuthorizationCode")]
        internal string AuthorizationCode { get; private set; }

        [JsonProperty("TransactionRrn")]
        internal string TransactionRrn { get; private set; }

       
        /// <summary>
        /// Parameter names must keep matching the JSON names, ignoring case, so Newtonsoft.Json can
        /// bind stored values to them when it deserializes.
        /// </summary>
        [JsonConstructor]
        private PaymentCard(decimal paymentAmount, 
                            string acquirerId, 
                            string terminalId, 
                            double commissionAmount, 
                            string operationName, 
                            string cardNumber, 
                            string paymentSystem, 
                            string authorizationCode, 
                            string transactionRrn)
        {
            PaymentAmount = paymentAmount;
            AcquirerId = acquirerId;
            TerminalId = terminalId;
            CommissionAmount = commissionAmount;
            OperationName = operationName;
            CardNumber = cardNumber;
            PaymentSystem = paymentSystem;
            AuthorizationCode = authorizationCode;
            TransactionRrn = transactionRrn;
        }

        /// <summary>
        /// Other code can create a record only through this method. It passes every value through
        /// with no checks, so a null argument is written as null in the JSON.
        /// </summary>
        internal static PaymentCard Create(decimal paymentAmount
            , string acquirerId, string terminalId, double commissionAmount, string operationName, string cardNumber, string paymentSystem, string authorizationCode, string transactionRrn)
        {
            return new PaymentCard(paymentAmount, acquirerId, terminalId, commissionAmount, operationName, cardNumber, paymentSystem, authorizationCode, transactionRrn);
        }
    }
}
