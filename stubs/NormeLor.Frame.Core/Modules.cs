// Stand-in for the host framework's module and service bases: only what the plug-in derives from.
using Microsoft.Extensions.DependencyInjection;

namespace NormeLor.Frame.Core.Modules
{
    /// <summary>
    /// The host runs each action on its IServiceCollection, lowest priority number first.
    /// </summary>
    public abstract class ModuleInitializerBase
    {
        public abstract IEnumerable<KeyValuePair<int, Action<IServiceCollection>>> ConfigureServicesActionsByPriorities { get; }
    }
}

namespace NormeLor.Frame.Core.Services
{
    public abstract class ServiceBase
    {
    }
}
