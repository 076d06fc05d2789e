/*
 * Supplies the plugin's event subscriptions as disposables, one for each handler registration.
 */
using System;
using System.Collections.Generic;

namespace Brarovo.Front.Api.VerifonePaymentPlugin.Interfaces
{
    /// <summary>
    /// Обработчик подписки на нужные обработчики событий.
    /// </summary>
    internal interface ISubscription
    {
        IEnumerable<IDisposable> GetSubscriptions();
    }
}
