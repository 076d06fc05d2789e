/*
 * Declares one terminal operation: it takes parameters, merchant settings and an action, and
 * reports success with either a result or an error text.
 */
using System.Collections.Generic;
using CardPay.PosApi;
using Brarovo.Front.Api.UI;
using Brarovo.Front.Api.VerifonePaymentPlugin.Models;

namespace Brarovo.Front.Api.VerifonePaymentPlugin.Interfaces
{
    internal interface IVerifoneAPI
    {
        bool Action(Dictionary<string, string> posSetParameters, MerchantSettings merchantSettings,
            Action posApiAction, IViewManager viewManager, out Models.Result result, out string error);
    }
}
