using Microsoft.Extensions.DependencyInjection;
using Brarovo.Front.Api.VerifonePaymentPlugin.Interfaces;
using Brarovo.Front.Api.VerifonePaymentPlugin.Service.ChequeTaskProcessor;
using Brarovo.Front.Api.VerifonePaymentPlugin.Service.PaymentProcessor;
using Brarovo.Front.Api.VerifonePaymentPlugin.Service.Project.PosnetAPI;
using Brarovo.Front.Api.VerifonePaymentPlugin.Storages;
using Brarovo.Front.Api.VerifonePaymentPlugin.Subscriptions;
using CardPay;

namespace Brarovo.Front.Api.VerifonePaymentPlugin.Service.Project
{
    internal class DependencyInjection
    {
        internal static IServiceCollection ConfigureService()
        {
            IServiceCollection services = new ServiceCollection();

            services.AddSingleton<Devices.IChequeTaskProcessor, VerifoneChequeTaskProcessor>();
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
