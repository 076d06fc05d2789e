/*
 * Maps one row of the Payment table: the identifiers and codes of a terminal transaction, its
 * creation time, and a removal flag with its time. New records come from CreateNew, which always
 * starts them as not removed, and RemovePayment marks an existing record as removed. Only those
 * two removal fields are updated when an existing row is saved again.
 */
using System;
using System.Data.Linq.Mapping;

namespace Brarovo.Front.Api.VerifonePaymentPlugin.Storages.Models
{
    [Table(Name = "Payment")]
    internal class Payment
    {
        #region DB fields

        /// <summary>
        /// Primary key; storage lookups and updates match on this value.
        /// </summary>
        [Column(CanBeNull = false, IsPrimaryKey = true)]
        public Guid Id { get; private set; }

        [Column(DbType = "NVarChar(100)", Name = "TransactionId", CanBeNull = true)]
        public string TransactionId { get; private set; }

        [Column(DbType = "NVarChar(100)", Name = "NumberReceipt", CanBeNull = true)]
        public string NumberReceipt { get; private set; }

        [Column(DbType = "NVarChar(100)", Name = "MerchantId", CanBeNull = true)]
        public string MerchantId { get; private set; }

        [Column(DbType = "NVarChar(100)", Name = "TransactionCode", CanBeNull = true)]
        public string TransactionCode { get; private set; }

        [Column(DbType = "NVarChar(100)", Name = "OriginalAuthorizationCode", CanBeNull = true)]
        public string OriginalAuthorizationCode { get; private set; }

        [Column(DbType = "NVarChar(100)", Name = "CodeOriginalMessage", CanBeNull = true)]
        public string CodeOriginalMessage { get; private set; }

        [Column(DbType = "NVarChar(100)", Name = "CodeOriginalOperation", CanBeNull = true)]
        public string CodeOriginalOperation { get; private set; }

        /// <summary>
        /// Rows are flagged rather than deleted; this flag and TimeToDelete are the only values
        /// copied on update.
        /// </summary>
        [Column(Name = "Remove", DbType = "Bit", CanBeNull = true)]
        public bool Remove { get; set; }

        [Column(Name = "TimeToCreate", DbType = "DateTime", CanBeNull = false)]
        public DateTime TimeToCreate { get; private set; }

        /// <summary>
        /// Null until the payment is removed.
        /// </summary>
        [Column(Name = "TimeToDelete", DbType = "DateTime", CanBeNull = true)]
        public DateTime? TimeToDelete { get; set; }

        #endregion

        /// <summary>
        /// Parameterless constructor that LINQ to SQL uses to build entities when reading rows;
        /// values then reach the private setters.
        /// </summary>
        public Payment()
        {
        }

        /// <summary>
        /// The parameters take codeOriginalOperation before codeOriginalMessage, the reverse of the
        /// property order, so callers must pass them in this order.
        /// </summary>
        private Payment(Guid id, string transactionId, string numberReceipt, string merchantId, string transactionCode,
            string originalAuthorizationCode, string codeOriginalOperation, string codeOriginalMessage, DateTime timeToCreate)
        {
            OriginalAuthorizationCode = originalAuthorizationCode;
            CodeOriginalOperation = codeOriginalOperation;
            CodeOriginalMessage = codeOriginalMessage;
            TransactionCode = transactionCode;
            TransactionId = transactionId;
            NumberReceipt = numberReceipt;
            TimeToCreate = timeToCreate;
            MerchantId = merchantId;
            TimeToDelete = null;
            Remove = false;
            Id = id;
        }

        internal static Payment CreateNew(Guid id, string transactionId, string numberReceipt, string merchantId, string transactionCode,
            string originalAuthorizationCode, string codeOriginalOperation, string codeOriginalMessage, DateTime timeToCreate)
        {
            return new Payment(
                id,
                transactionId,
                numberReceipt,
                merchantId,
                transactionCode,
                originalAuthorizationCode,
                codeOriginalOperation,
                codeOriginalMessage,
                timeToCreate);
        }

        /// <summary>
        /// Changes the given instance in place and returns the same object; nothing is stored until
        /// it is passed to SaveOrUpdate.
        /// </summary>
        internal static Payment RemovePayment(Payment payment, DateTime timeToDelete)
        {
            payment.TimeToDelete = timeToDelete;
            payment.Remove = true;

            return payment;
        }
    }
}
