/*
 * Keeps payment records: SaveOrUpdate writes one, and GetPaymentByTransactionId finds it again by
 * its transaction Guid.
 */
using System;
using Brarovo.Front.Api.VerifonePaymentPlugin.Storages.Models;

namespace Brarovo.Front.Api.VerifonePaymentPlugin.Interfaces
{
    internal interface IStorage
    {
        void SaveOrUpdate(Payment payment);
        Payment GetPaymentByTransactionId(Guid transactionId);
    }
}
