/*
 * Registers the contract service into dependency injection through the framework's module
 * initializer. The single registration step is keyed under priority 20600.
 */
using Microsoft.Extensions.DependencyInjection;
using NormeLor.Frame.Core.Modules;
using NormeLor.Service.Plugin.Fadada.Implementation;

namespace NormeLor.Service.Plugin.Fadada
{
    public class ModuleInitializer : ModuleInitializerBase
    {
        public override IEnumerable<KeyValuePair<int, Action<IServiceCollection>>> ConfigureServicesActionsByPriorities
        {
            get
            {
                return new Dictionary<int, Action<IServiceCollection>>()
                {
                    [20600] = this.AddCoreServices,
                };
            }
        }

        private void AddCoreServices(IServiceCollection services)
        {
            // Transient registration gives every resolution a new ContractService, and with it a
            // new config read.
            services.AddTransient<IContractService, ContractService>();
        }

    }
}
