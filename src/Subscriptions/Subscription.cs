/*
 * Registers the plugin's parts with the host: the receipt task processor, the payment system, the
 * menu buttons and a handler for culture changes. Each registration returns a handle, and all
 * handles go onto one stack that is handed back to the caller for disposal. A culture change from
 * the host is applied both to the default cultures for new threads and to the current thread.
 */
using System;
using System.Globalization;
using System.Collections.Generic;
using System.Threading;
using Brarovo.Front.Api.VerifonePaymentPlugin.Extensions;
using Brarovo.Front.Api.VerifonePaymentPlugin.Interfaces;
using Brarovo.Front.Api.Devices;

namespace Brarovo.Front.Api.VerifonePaymentPlugin.Subscriptions
{
    internal class Subscription : ISubscription
    {
        private readonly IAddButtonToPluginsMenu _addButtonToPluginsMenu;

        private readonly IPluginContextWrapper _pluginContextWrapper;

        private readonly IChequeTaskProcessor _chequeTaskProcessor;

        private readonly IPaymentProcessor _paymentProcessor;

        /// <summary>
        /// Enumerating a stack yields the handles last-registered first, so disposing them in that
        /// order undoes registration in reverse.
        /// </summary>
        private readonly Stack<IDisposable> _subscriptions;

        public Subscription(
            IPaymentProcessor paymentProcessor,
            IPluginContextWrapper pluginContextWrapper,
            IChequeTaskProcessor chequeTaskProcessor,
            IAddButtonToPluginsMenu buttonToPluginsMenu)
        {
            _addButtonToPluginsMenu = buttonToPluginsMenu;
            _pluginContextWrapper = pluginContextWrapper;
            _chequeTaskProcessor = chequeTaskProcessor;
            _paymentProcessor = paymentProcessor;

            _subscriptions = new Stack<IDisposable>();
        }

        /// <summary>
        /// Each call pushes a fresh set of registrations onto the same stack and returns that stack
        /// itself, not a copy.
        /// </summary>
        public IEnumerable<IDisposable> GetSubscriptions()
        {
            _subscriptions.Push(_pluginContextWrapper.OperationService.RegisterChequeTaskProcessor(_chequeTaskProcessor));
            _subscriptions.Push(_pluginContextWrapper.OperationService.RegisterPaymentSystem(_paymentProcessor));
            _subscriptions.AddButtonSubscriptions(_pluginContextWrapper, _addButtonToPluginsMenu);
            // The notification delivers a pair: Item1 is passed as the culture and Item2 as the UI
            // culture.
            _subscriptions.Push(_pluginContextWrapper.NotificationService.CurrentCultureChanged.Subscribe(x => Subscription.InitLocalization(x.Item1, x.Item2)));
            return _subscriptions;
        }

        private static void InitLocalization(CultureInfo culture = null, CultureInfo uiCulture = null)
        {
            // The host terminal settings are used only when both values are null; if just one is
            // null, that null is assigned as it is.
            if ((culture == null) && (uiCulture == null))
            {
                var terminalSettings = PluginContext.Operations.GetHostTerminalSettings();
                culture = terminalSettings.Culture;
                uiCulture = terminalSettings.UICulture;
            }

            // Setting the defaults affects only threads created later, so the current thread is
            // set explicitly as well.
            CultureInfo.DefaultThreadCurrentUICulture = uiCulture;
            CultureInfo.DefaultThreadCurrentCulture = culture;

            Thread.CurrentThread.CurrentUICulture = uiCulture;
            Thread.CurrentThread.CurrentCulture = culture;
        }
    }
}
