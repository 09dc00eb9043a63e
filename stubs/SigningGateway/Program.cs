// Stand-in for the signing gateway: started by `dotnet run --project stubs/SigningGateway`, it
// listens on ContractReturnUrl from the plug-in's config/Fadada.json.
using NormeLor.Service.Plugin.Config;
using NormeLor.Service.Plugin.Fadada.DTO;

var config = new ConfigServerice().ReadConfig<FadadaConfig>("config/Fadada.json");
SigningGateway.SigningGatewayApp.Create(config, config.ContractReturnUrl).Run();
