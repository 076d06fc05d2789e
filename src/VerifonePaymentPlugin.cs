/*
 * Builds the plugin's service container at start, checks the licence and then the settings, and
 * registers all of the plugin's subscriptions with the host. On success it posts a notification;
 * any exception along the way is shown as an error message, logged, and ends with a request to the
 * host to shut the plugin down. The subscription handles gathered at start are disposed when the
 * host disposes the plugin.
 */
using System;
using System.Collections.Generic;
using Microsoft.Extensions.DependencyInjection;
using Brarovo.Front.Api.Attributes;
using Brarovo.Front.Api.VerifonePaymentPlugin.Extensions;
using Brarovo.Front.Api.VerifonePaymentPlugin.Interfaces;
using Brarovo.Front.Api.VerifonePaymentPlugin.Resources;
using Brarovo.Front.Api.VerifonePaymentPlugin.Service.Project;
using Brarovo.Front.Api.Exceptions;

namespace Brarovo.Front.Api.VerifonePaymentPlugin
{
    [PluginLicenseModuleId(21082918)]
    public class VerifonePaymentPlugin : IFrontPlugin
    {
        #region Dependency Injection
        private readonly IServiceProvider _serviceProvider;

        private readonly IServiceCollection _services;

        private readonly ISubscription _subscription;
        #endregion Dependency Injection

        private readonly IValidate _validate;

        /// <summary>
        /// Starts as an empty array because the assignment below runs only after both checks pass,
        /// so Dispose has nothing to walk when start failed early.
        /// </summary>
        private readonly IEnumerable<IDisposable> _subscriptions = Array.Empty<IDisposable>();

        public VerifonePaymentPlugin()
        {
            PluginLog.DebugInfo(PluginContext.Log, "Start");
            try
            {
                _services = DependencyInjection.ConfigureService();
                _serviceProvider = _services.BuildServiceProvider();

                _validate = _serviceProvider.GetRequiredService<IValidate>();
                _subscription = _serviceProvider.GetRequiredService<ISubscription>();

                // The licence is checked before the settings, so an invalid licence is reported
                // even if the settings are also wrong; both failures throw into the catch below.
                if (!_validate.IsLicenseValid())
                {
                    throw new PluginSettingsException(Resource.DeveloperLicenseIsNotSupported);
                }
                if (!_validate.IsValidConfig(out var resultErrorMessage))
                {
                    // The validator's message is shown with a period appended.
                    throw new PluginSettingsException(resultErrorMessage + ".");
                }

                _subscriptions = _subscription.GetSubscriptions();
                PluginContext.Operations.AddNotificationMessage(
                    Resource.PluginStartedSuccessfully + " " + GlobalConst.NamePlugin, GlobalConst.NamePlugin);
                PluginLog.DebugInfo(PluginContext.Log,
                    "Plugin " + GlobalConst.NamePlugin + " started successfully");
            }
            catch (Exception e)
            {
                // A licence or settings failure shows its own message after the generic text.
                PluginContext.Operations.AddErrorMessage(Resource.PluginFailedToStart + ". " + GlobalConst.NamePlugin
                    + (e is PluginSettingsException ? ": " + e.Message : string.Empty), GlobalConst.NamePlugin);
                PluginLog.DebugError(PluginContext.Log, "Plugin not started  ERROR", e);
                // Asks the host to stop the plugin after the failure has been shown and logged.
                PluginContext.Shutdown();
            }
        }

        public void Dispose()
        {
            // Walks the handles in the order the collection yields them; for the stack from
            // Subscription that is the reverse of registration.
            foreach (var subscription in _subscriptions)
                subscription.Dispose();
        }
    }
}
