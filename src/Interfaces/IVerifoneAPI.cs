/*
 * Sends one terminal operation with its parameter dictionary and merchant settings. It returns
 * success, the terminal Result, and an error text on failure.
 */
using System;
using System.Collections.Generic;
using static CardPay.PosApi;
using Brarovo.Front.Api.UI;
using Brarovo.Front.Api.VerifonePaymentPlugin.Enums;
using Brarovo.Front.Api.VerifonePaymentPlugin.Models;

namespace Brarovo.Front.Api.VerifonePaymentPlugin.Interfaces
{
    internal interface IVerifoneAPI
    {
        bool Action(Dictionary<string, string> posSetParameters, MerchantSettings merchantSettings, CardPay.PosApi.Action posApiAction, IViewManager viewManager, out Result result, out string error);
    }
}
