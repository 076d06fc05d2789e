/*
 * Exposes the static PluginContext log, operations, integration and notification services as
 * virtual instance properties, so consumers receive them through injection and can be given
 * overrides.
 */
using Brarovo.Front.Api.VerifonePaymentPlugin.Interfaces;

namespace Brarovo.Front.Api.VerifonePaymentPlugin.Service.Project
{
    internal class PluginContextWrapper : IPluginContextWrapper
    {
        public virtual ILog Log => PluginContext.Log;

        public virtual IOperationService OperationService => PluginContext.Operations;

        public virtual IPluginIntegrationService PluginIntegrationService => PluginContext.Integration;

        public virtual INotificationService NotificationService => PluginContext.Notifications;
    }
}
