/*
 * Reprints earlier documents, either the day-closing copy or a receipt by number, returning
 * success with a result or an error text.
 */
using Brarovo.Front.Api.UI;

namespace Brarovo.Front.Api.VerifonePaymentPlugin.Interfaces
{
    internal interface IDocumentManager
    {
        bool CopyCloseDay(IViewManager viewManager, out Models.Result result, out string error);
        bool CopyReceiptByNumber(IViewManager viewManager, out Models.Result result, out string error);
    }
}
