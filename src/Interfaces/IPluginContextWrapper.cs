/*
 * Gives plugin code the host's log, operation, integration and notification services through a
 * single object.
 */
using Brarovo.Front.Api.Attributes;

namespace Brarovo.Front.Api.VerifonePaymentPlugin.Interfaces
{
    /// <summary>
    /// Представляет обертку для контекста средствами, которой обращение к нему осущетсвляется непосредственно.
    /// </summary>
    internal interface IPluginContextWrapper
    {
        ILog Log { get; }


        IOperationService OperationService { get; }
        IPluginIntegrationService PluginIntegrationService { get; }
        INotificationService NotificationService { get; }
    }
}
