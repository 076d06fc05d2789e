/*
 * Two checks: license validity, and configuration validity with a reason when it fails.
 */
namespace Brarovo.Front.Api.VerifonePaymentPlugin.Interfaces
{
    internal interface IValidate
    {
        bool IsLicenseValid();
        bool IsValidConfig(out string error);
    }
}
