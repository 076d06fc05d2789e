/*
 * Runs card sales and refunds on the terminal for a given sum, and Return also receives a stored
 * Payment record. Both report success through the flag, the Result and an error text.
 */
using System;
using Brarovo.Front.Api.Data.Organization;
using Brarovo.Front.Api.UI;
using Brarovo.Front.Api.VerifonePaymentPlugin.Storages.Models;
using Result = Brarovo.Front.Api.VerifonePaymentPlugin.Models.Result;

namespace Brarovo.Front.Api.VerifonePaymentPlugin.Interfaces
{
    internal interface IPaymentManager
    {
        bool Pay(decimal sum, CardPay.PosApi.Action posApiAction, IViewManager viewManager, IPointOfSale pointOfSale, out Result result, out string error);

        bool Return(decimal sum, CardPay.PosApi.Action posApiAction, Payment payment, IViewManager viewManager, IPointOfSale pointOfSale, out Result result, out string error);
    }
}
