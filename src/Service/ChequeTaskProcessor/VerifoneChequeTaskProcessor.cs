/*
 * The plug-in's receipt task processor, which Subscription registers with the host. The plug-in
 * itself calls none of its members.
 */
using Brarovo.Front.Api.Devices;

namespace Brarovo.Front.Api.VerifonePaymentPlugin.Service.ChequeTaskProcessor
{
    internal class VerifoneChequeTaskProcessor : IChequeTaskProcessor
    {
    }
}
