/*
 * Repeats earlier terminal documents, such as the end-of-day report and a receipt. Each call
 * returns true with the terminal's Result, or false with an error text.
 */
using Brarovo.Front.Api.UI;
using Brarovo.Front.Api.VerifonePaymentPlugin.Models;

namespace Brarovo.Front.Api.VerifonePaymentPlugin.Interfaces
{
    /// <summary>
    /// Инитерфейс для управления документооборотом
    /// </summary>
    internal interface IDocumentManager
    {
        bool CopyCloseDay(IViewManager viewManager, out Result result, out string error);
        bool CopyReceiptByNumber(IViewManager viewManager, out Result result, out string error);
    }
}
