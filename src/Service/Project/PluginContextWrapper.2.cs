using Brarovo.Front.Api.Devices;
using Brarovo.Front.Api.VerifonePaymentPlugin.Interfaces;

namespace Brarovo.Front.Api.VerifonePaymentPlugin.Service.Project
{
    internal class PluginContextWrapper : IPluginContextWrapper
    {
        public virtual ILog Log => PluginContext.Log;

        public virtual IOperationService OperationService => PluginContext.Operations;

        public virtual IPluginIntegrationService PluginIntegrationService => PluginContext.Integration;

        public virtual INotificationService NotificationService => PluginContext.Notifications;

        public PluginContextWrapper()
        {
        }
    }
}
