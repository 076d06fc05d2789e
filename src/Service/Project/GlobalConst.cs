/*
 * Holds the plugin's name as one shared string constant.
 */
namespace Brarovo.Front.Api.VerifonePaymentPlugin.Service.Project
{
    internal class GlobalConst
    {
        internal const string NamePlugin = "VerifonePaymentPlugin";
    }
}
