/*
 * A LINQ to SQL context over the Payment table, used by the storage class for one operation at a
 * time. Every database call is wrapped so that any failure is logged together with its exception.
 * The failure is then rethrown as a plain Exception that carries only a localized message.
 */
using System;
using System.Linq;
using System.Data.Linq;
using System.Data.SqlServerCe;
using Brarovo.Front.Api.VerifonePaymentPlugin.Extensions;
using Brarovo.Front.Api.VerifonePaymentPlugin.Interfaces;
using Brarovo.Front.Api.VerifonePaymentPlugin.Storages.Models;
using Brarovo.Front.Api.VerifonePaymentPlugin.Resources;

namespace Brarovo.Front.Api.VerifonePaymentPlugin.Storages
{
    internal sealed class StorageDataContext : DataContext
    {
        private readonly ILog _log;

        public StorageDataContext(IPluginContextWrapper pluginContext, SqlCeConnection connection)
            : base(connection)
        {
            _log = pluginContext.Log;
        }
        private Table<Payment> PaymentEntities => GetTable<Payment>();

        /// <summary>
        /// Looks the record up by Id. A new Id is inserted whole, while an existing one only gets
        /// Remove and TimeToDelete copied, so the other stored fields never change. For example,
        /// saving the result of RemovePayment marks the stored row as removed.
        /// </summary>
        public void SaveOrUpdate(Payment payment)
        {
            ExecuteDatabaseOperation(() =>
            {
                // This nested call is wrapped too: a failure inside it is logged, rethrown, and
                // then logged again by the outer wrapper.
                var paymentInDb = GetPaymentByTransactionId(payment.Id);
                if (paymentInDb == null)
                    PaymentEntities.InsertOnSubmit(payment);
                else
                {
                    paymentInDb.Remove = payment.Remove;
                    paymentInDb.TimeToDelete = payment.TimeToDelete;
                }
                SubmitChanges();
            });
        }

        public Payment GetPaymentByTransactionId(Guid transactionId)
        {
            // Matches on the primary key Id, not on the TransactionId column, and returns null
            // when no row matches.
            return ExecuteDatabaseOperation(() => PaymentEntities.FirstOrDefault(p => p.Id == transactionId));
        }

        private void ExecuteDatabaseOperation(Action action)
        {
            try
            {
                action();
            }
            catch (Exception e)
            {
                _log.Error("Database operation failed.", e);
                // The original exception is not attached, so callers see only the message and the
                // details exist only in the log.
                throw new Exception(Resource.DatabaseOperationFailed);
            }
        }

        private T ExecuteDatabaseOperation<T>(Func<T> func)
        {
            try
            {
                return func();
            }
            catch (Exception e)
            {
                _log.Error("Database operation failed.", e);
                throw new Exception(Resource.DatabaseOperationFailed);
            }
        }
    }
}
