namespace Brarovo.Front.Api.VerifonePaymentPlugin.Service.Project
{
    internal class GlobalConst
    {
        internal const string NamePlugin = "VerifonePaymentPlugin";
    }
}
