/*
 * Checks the license and the configuration, and a failed configuration check also returns an error
 * text.
 */
namespace Brarovo.Front.Api.VerifonePaymentPlugin.Interfaces
{
    /// <summary>
    /// Провайдер для проверки валидности.
    /// </summary>
    internal interface IValidate
    {
        bool IsLicenseValid();
        bool IsValidConfig(out string error);
    }
}
