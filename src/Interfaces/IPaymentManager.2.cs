/*
 * Payment and refund of a sum at a point of sale, each reporting success with a result or an error
 * text.
 */
using Brarovo.Front.Api.Data.Organization;
using Brarovo.Front.Api.UI;
using Brarovo.Front.Api.VerifonePaymentPlugin.Storages.Models;

namespace Brarovo.Front.Api.VerifonePaymentPlugin.Interfaces
{
    internal interface IPaymentManager
    {
        bool Pay(decimal sum, CardPay.PosApi.Action posApiAction, IViewManager viewManager, IPointOfSale pointOfSale,
            out Models.Result result, out string error);

        /// <summary>
        /// Unlike Pay, Return also receives a stored Payment record alongside the sum.
        /// </summary>
        bool Return(decimal sum, CardPay.PosApi.Action posApiAction, Payment payment, IViewManager viewManager,
            IPointOfSale pointOfSale, out Models.Result result, out string error);
    }
}
