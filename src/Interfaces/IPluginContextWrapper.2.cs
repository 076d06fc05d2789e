/*
 * Exposes the host's log and services through an interface, so the code using them can be given a
 * substitute.
 */
namespace Brarovo.Front.Api.VerifonePaymentPlugin.Interfaces
{
    internal interface IPluginContextWrapper
    {
        ILog Log { get; }
        IOperationService OperationService { get; }
        IPluginIntegrationService PluginIntegrationService { get; }
        INotificationService NotificationService { get; }
    }
}
