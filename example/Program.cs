// The start: does the host's part (DI, host services, module registration) and calls one job.
// Usage: dotnet run --project example -- <IContractService method> <file with the argument as JSON> [BatchAutomaticKey]
using System.Text.Json;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using NormeLor.Frame.Core.Common.Helper;
using NormeLor.Service.Plugin.Caches;
using NormeLor.Service.Plugin.Config;
using NormeLor.Service.Plugin.Fadada;

var services = new ServiceCollection()
    .AddLogging(logging => logging.AddConsole())
    .AddSingleton<IConfigServerice, ConfigServerice>()
    .AddSingleton<IRedisCachesService, RedisCachesService>();
foreach (var action in new ModuleInitializer().ConfigureServicesActionsByPriorities.OrderBy(p => p.Key))
{
    action.Value(services);
}
using var provider = services.BuildServiceProvider();
var contractService = provider.GetRequiredService<IContractService>();

var method = typeof(IContractService).GetMethod(args[0]);
var parameters = method.GetParameters();
var arguments = new object[parameters.Length];
arguments[0] = JsonSerializer.Deserialize(File.ReadAllText(args[1]), parameters[0].ParameterType, JsonSerializerOptions.Web);
if (parameters.Length > 1)
{
    arguments[1] = args.Length > 2 ? args[2] : null;
}
var result = method.Invoke(contractService, arguments);
if (result is Task task)
{
    await task;
    result = task.GetType().GetProperty("Result").GetValue(task);
}
Console.WriteLine(StringHelper.Serialize(result));
