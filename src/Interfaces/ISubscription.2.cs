/*
 * Supplies handles whose disposal ends the subscriptions they represent.
 */
using System;
using System.Collections.Generic;

namespace Brarovo.Front.Api.VerifonePaymentPlugin.Interfaces
{
    internal interface ISubscription
    {
        IEnumerable<IDisposable> GetSubscriptions();
    }
}
