/*
 * Builds the service collection the plugin resolves its parts from. Every interface is registered
 * as a singleton, so each consumer shares one instance of it. Because SettingsProvider is a
 * singleton, its cached merchant list is the same one seen by Validate, DocumentManager and
 * PaymentManager.
 */
using CardPay;
using Microsoft.Extensions.DependencyInjection;
using Brarovo.Front.Api.Devices;
using Brarovo.Front.Api.VerifonePaymentPlugin.Interfaces;
using Brarovo.Front.Api.VerifonePaymentPlugin.Service.ChequeTaskProcessor;
using Brarovo.Front.Api.VerifonePaymentPlugin.Service.PaymentProcessor;
using Brarovo.Front.Api.VerifonePaymentPlugin.Service.Project.PosnetAPI;
using Brarovo.Front.Api.VerifonePaymentPlugin.Storages;
using Brarovo.Front.Api.VerifonePaymentPlugin.Subscriptions;

namespace Brarovo.Front.Api.VerifonePaymentPlugin.Service.Project
{
    internal class DependencyInjection
    {
        /// <summary>
        /// Returns the collection without building a provider, so the caller must build one before
        /// resolving anything. PosApi is registered by its concrete type, so it can only be
        /// resolved as PosApi.
        /// </summary>
        internal static IServiceCollection ConfigureService()
        {
            var services = new ServiceCollection();

            services.AddSingleton<IChequeTaskProcessor, VerifoneChequeTaskProcessor>();
            services.AddSingleton<IAddButtonToPluginsMenu, AddButtonToPluginsMenu>();
            services.AddSingleton<IPluginContextWrapper, PluginContextWrapper>();
            services.AddSingleton<IPaymentProcessor, VerifonePaymentProcessor>();
            services.AddSingleton<ISettingsProvider, SettingsProvider>();
            services.AddSingleton<IDocumentManager, DocumentManager>();
            services.AddSingleton<IPaymentManager, PaymentManager>();
            services.AddSingleton<IReportManager, ReportManager>();
            services.AddSingleton<ISubscription, Subscription>();
            services.AddSingleton<IVerifoneAPI, VerifoneAPI>();
            services.AddSingleton<IValidate, Validate>();
            services.AddSingleton<IStorage, Storage>();
            services.AddSingleton<PosApi>();

            return services;
        }
    }
}
