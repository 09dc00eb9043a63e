/*
 * Drives IContractService end to end against the in-process signing gateway. Each test resolves
 * the service through ModuleInitializer with a FadadaConfig whose ContractReturnUrl is the
 * gateway's address, calls one method, then reads the outcome back from the gateway's
 * /ContractInfo reply. Through IClassFixture, one gateway and its in-memory store serve the whole
 * class, so each test makes fresh contract codes with NewCode and never sees another test's
 * contracts. The fixture and the service both take Key and EncryptKey from Config, so their checks
 * agree. Only ShowContract runs against config/Fadada.json instead.
 */
using System.Net;
using System.Net.Sockets;
using System.Text.Json;
using Microsoft.AspNetCore.Builder;
using Microsoft.Extensions.DependencyInjection;
using NormeLor.Frame.Core.Common.Helper;
using NormeLor.Frame.Core.Common.Model;
using NormeLor.Service.Plugin.Caches;
using NormeLor.Service.Plugin.Config;
using NormeLor.Service.Plugin.Fadada;
using NormeLor.Service.Plugin.Fadada.DTO;
using SigningGateway;
using Xunit;

namespace NormeLor.Service.Plugin.Fadada.Tests
{
    /// <summary>
    /// The signing gateway stand-in, started in-process on a free loopback port.
    /// </summary>
    public class GatewayFixture : IAsyncLifetime
    {
        private WebApplication app;
        public string Url { get; private set; }

        public async Task InitializeAsync()
        {
            app = SigningGatewayApp.Create(ContractServiceTests.Config(null), "http://127.0.0.1:0");
            await app.StartAsync();
            Url = app.Urls.First();
        }

        public async Task DisposeAsync() => await app.DisposeAsync();
    }

    public class ContractServiceTests(GatewayFixture gateway) : IClassFixture<GatewayFixture>
    {
        /// <summary>
        /// Returns the given FadadaConfig for any path, so Resolve can aim the service at the
        /// gateway without a file. A T that FadadaConfig can't be cast to throws
        /// InvalidCastException.
        /// </summary>
        private class GivenConfig(FadadaConfig config) : IConfigServerice
        {
            public T ReadConfig<T>(string path) => (T)(object)config;
        }

        /// <summary>
        /// Sending is plain by default. ErpCode, DisplayErpCode and PdfWebUrl are distinct
        /// placeholders, so AuthorizedSending can tell the config's values from those of the sent
        /// contracts.
        /// </summary>
        public static FadadaConfig Config(string url, bool isAuthorize = false, bool authorizeSent = false) => new()
        {
            Key = "test-key",
            EncryptKey = "test-encrypt-key",
            ContractReturnUrl = url,
            IsAuthorize = isAuthorize,
            AuthorizeSent = authorizeSent,
            ErpCode = "CONFIG-ERP",
            DisplayErpCode = "DISPLAY-ERP",
            PdfWebUrl = "http://config.local/pdf",
        };

        /// <summary>
        /// Resolves IContractService as the host does; a null config reads config/Fadada.json.
        /// </summary>
        private static IContractService Resolve(FadadaConfig config)
        {
            // Registers what Program.cs registers and runs the module actions lowest key first, as
            // the host does. Only the config source differs.
            var services = new ServiceCollection()
                .AddLogging()
                .AddSingleton<IRedisCachesService, RedisCachesService>()
                .AddSingleton(config == null ? new ConfigServerice() : (IConfigServerice)new GivenConfig(config));
            foreach (var action in new ModuleInitializer().ConfigureServicesActionsByPriorities.OrderBy(p => p.Key))
            {
                action.Value(services);
            }
            return services.BuildServiceProvider().GetRequiredService<IContractService>();
        }

        /// <summary>
        /// Builds a new container on each read.
        /// </summary>
        private IContractService Service => Resolve(Config(gateway.Url));

        /// <summary>
        /// Format N gives 32 hex digits without hyphens. A new code for each contract keeps tests
        /// apart in the shared store.
        /// </summary>
        private static string NewCode() => Guid.NewGuid().ToString("N");

        /// <summary>
        /// The gateway answers with the StoredContract serialized into Msg. StringHelper writes
        /// PascalCase names, which the default case-sensitive options read back. On failure, Msg
        /// becomes the assertion text.
        /// </summary>
        private async Task<StoredContract> InfoAsync(string code)
        {
            var result = await Service.ShowContractInfoAsync(code);
            Assert.True(result.Success, result.Msg);
            return JsonSerializer.Deserialize<StoredContract>(result.Msg);
        }

        private static BatchDetailsModel Pdf(string code) => new() { ErpCode = "E-" + code, Title = "销售合同", PdfWebUrl = "http://files.local/" + code, OriginalContractCode = code };

        private static ContractBatchTemplateModel Template(string code) => new()
        {
            ErpCode = "E-" + code,
            Title = "模板合同",
            Mobile = "13800000000",
            OriginalContractCode = code,
            Parameters = new Dictionary<string, string> { ["甲方"] = "张三" },
        };

        /// <summary>
        /// Status 1 is what the gateway's Save gives every newly created contract.
        /// </summary>
        private static void AssertStored(BatchDetailsModel sent, StoredContract stored, string batchAutomaticKey)
        {
            Assert.Equal((sent.ErpCode, sent.Title, sent.PdfWebUrl, batchAutomaticKey, 1), (stored.ErpCode, stored.Title, stored.PdfWebUrl, stored.BatchAutomaticKey, stored.Status));
        }

        private static void AssertStored(ContractBatchTemplateModel sent, StoredContract stored, string batchAutomaticKey)
        {
            Assert.Equal((sent.ErpCode, sent.Title, sent.Mobile, batchAutomaticKey, 1), (stored.ErpCode, stored.Title, stored.Mobile, stored.BatchAutomaticKey, stored.Status));
            // The tuple holds only scalars, so Parameters is checked here. xUnit compares
            // dictionaries entry by entry.
            Assert.Equal(sent.Parameters, stored.Parameters);
        }

        /// <summary>
        /// Resolve(null) reads config/Fadada.json, so the callback is encrypted with that file's
        /// EncryptKey. A current TimeStamp is expected to pass. One 11 minutes old should be
        /// refused as 时间超时, and the same reply sealed with another key as 解密失败!.
        /// </summary>
        [Fact]
        public void ShowContract_ReadsCallbacksUnderTheConfiguredEncryptKey()
        {
            var service = Resolve(null);
            var encryptKey = new ConfigServerice().ReadConfig<FadadaConfig>("config/Fadada.json").EncryptKey;
            var details = new List<ContractSigningModel> { new() { OriginalContractCode = "C1", Status = 0, PdfWebUrl = "http://files.local/signed" } };

            var fresh = service.ShowContract(EncryptServerHelper.ShowEncrypt(new SigningReply { TimeStamp = DateTime.Now.Ticks, Details = details }, encryptKey));
            Assert.True(fresh.Success);
            Assert.Equal("C1", Assert.Single(fresh.Value).OriginalContractCode);

            var stale = service.ShowContract(EncryptServerHelper.ShowEncrypt(new SigningReply { TimeStamp = DateTime.Now.AddMinutes(-11).Ticks, Details = details }, encryptKey));
            Assert.False(stale.Success);
            Assert.Equal("时间超时", stale.Msg);

            var otherKey = service.ShowContract(EncryptServerHelper.ShowEncrypt(new SigningReply { TimeStamp = DateTime.Now.Ticks, Details = details }, "other-key"));
            Assert.False(otherKey.Success);
            Assert.Equal("解密失败!", otherKey.Msg);
        }

        /// <summary>
        /// IsAuthorize without AuthorizeSent is expected to report success with the debug message
        /// but post nothing. The lookup through the normal config proves this, since the gateway
        /// doesn't know the code.
        /// </summary>
        [Fact]
        public async Task DebugMode_ReportsSuccessAndSendsNothing()
        {
            var code = NewCode();
            var result = await Resolve(Config(gateway.Url, isAuthorize: true)).CreatContractAsync([Pdf(code)], "B1");
            Assert.True(result.Success);
            Assert.Equal("调试模式,不发送!", result.Msg);
            Assert.False((await Service.ShowContractInfoAsync(code)).Success);
        }

        [Fact]
        public async Task CreatContractAsync_StoresEveryContractOfTheBatch()
        {
            var batch = new List<BatchDetailsModel> { Pdf(NewCode()), Pdf(NewCode()) };
            Assert.True((await Service.CreatContractAsync(batch, "B1")).Success);
            foreach (var sent in batch)
            {
                AssertStored(sent, await InfoAsync(sent.OriginalContractCode), "B1");
            }
        }

        [Fact]
        public async Task CreatContractReturnAsync_StoresTheContract()
        {
            var sent = Pdf(NewCode());
            Assert.True((await Service.CreatContractReturnAsync(sent, "B2")).Success);
            AssertStored(sent, await InfoAsync(sent.OriginalContractCode), "B2");
        }

        /// <summary>
        /// Template contracts carry Mobile and Parameters in place of a PDF URL, and both are
        /// checked after the round trip.
        /// </summary>
        [Fact]
        public async Task CreatContractTemplateAsync_StoresEveryTemplateWithItsParameters()
        {
            var batch = new List<ContractBatchTemplateModel> { Template(NewCode()), Template(NewCode()) };
            Assert.True((await Service.CreatContractTemplateAsync(batch, "B3")).Success);
            foreach (var sent in batch)
            {
                AssertStored(sent, await InfoAsync(sent.OriginalContractCode), "B3");
            }
        }

        [Fact]
        public async Task CreatContractTemplateReturnAsync_StoresTheTemplate()
        {
            var sent = Template(NewCode());
            Assert.True((await Service.CreatContractTemplateReturnAsync(sent, "B4")).Success);
            AssertStored(sent, await InfoAsync(sent.OriginalContractCode), "B4");
        }

        [Fact]
        public async Task CreatContractTemplateDisplayReturnAsync_StoresTheDemonstration()
        {
            var sent = Template(NewCode());
            Assert.True((await Service.CreatContractTemplateDisplayReturnAsync(sent, "B5")).Success);
            AssertStored(sent, await InfoAsync(sent.OriginalContractCode), "B5");
        }

        /// <summary>
        /// A Status of 2 from the caller is expected to reach the gateway as 6, read back from
        /// SmsStatus. For a code the gateway never stored, its reply lists that code after 合同不存在:,
        /// which Contains finds.
        /// </summary>
        [Fact]
        public async Task CreatContractSmsAsync_SendsStatus2As6AndNamesUnknownContracts()
        {
            var code = NewCode();
            await Service.CreatContractReturnAsync(Pdf(code), "B6");
            var result = await Service.CreatContractSmsAsync([new() { OriginalContractCode = code, Status = 2, GenerateName = "李四" }]);
            Assert.True(result.Success, result.Msg);
            Assert.Equal(6, (await InfoAsync(code)).SmsStatus);

            var unknown = NewCode();
            result = await Service.CreatContractSmsAsync([new() { OriginalContractCode = unknown, Status = 1 }]);
            Assert.False(result.Success);
            Assert.Contains(unknown, result.Msg);
        }

        /// <summary>
        /// The gateway marks a cancelled contract with Status 4 and keeps the sent Remarks.
        /// </summary>
        [Fact]
        public async Task CreatContractCancellationAsync_CancelsTheContract()
        {
            var code = NewCode();
            await Service.CreatContractReturnAsync(Pdf(code), "B7");
            var result = await Service.CreatContractCancellationAsync(new() { OriginalContractCode = code, Status = 4, Remarks = "客户取消" });
            Assert.True(result.Success, result.Msg);
            var stored = await InfoAsync(code);
            Assert.Equal((4, "客户取消"), (stored.Status, stored.Remarks));
        }

        /// <summary>
        /// An unknown code gets Success false and a 合同不存在 message from the gateway.
        /// </summary>
        [Fact]
        public async Task ShowContractInfoAsync_FailsForAnUnknownCode()
        {
            var result = await Service.ShowContractInfoAsync(NewCode());
            Assert.False(result.Success);
            Assert.False(string.IsNullOrEmpty(result.Msg));
        }

        /// <summary>
        /// With IsAuthorize and AuthorizeSent both set, the stored contract should carry the
        /// config's ErpCode and PdfWebUrl in place of the sent ones. A display return should carry
        /// DisplayErpCode.
        /// </summary>
        [Fact]
        public async Task AuthorizedSending_ReplacesCodesAndUrlFromTheConfig()
        {
            var config = Config(gateway.Url, isAuthorize: true, authorizeSent: true);
            var service = Resolve(config);
            var batch = new List<BatchDetailsModel> { Pdf(NewCode()) };
            Assert.True((await service.CreatContractAsync(batch, "B8")).Success);
            var stored = await InfoAsync(batch[0].OriginalContractCode);
            Assert.Equal((config.ErpCode, config.PdfWebUrl), (stored.ErpCode, stored.PdfWebUrl));

            var display = Template(NewCode());
            Assert.True((await service.CreatContractTemplateDisplayReturnAsync(display, "B8")).Success);
            Assert.Equal(config.DisplayErpCode, (await InfoAsync(display.OriginalContractCode)).ErpCode);
        }

        /// <summary>
        /// Binding port 0 and stopping leaves a port with no listener, so the post is refused and
        /// Msg is expected to hold the exception text. Putting /missing ahead of whatever route the
        /// service adds puts the path outside the gateway's /Signing group. The gateway then
        /// answers 404, which is expected back as Code.
        /// </summary>
        [Fact]
        public async Task FailedPost_ReturnsTheTransportMsgAndCode()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var closedUrl = $"http://127.0.0.1:{((IPEndPoint)listener.LocalEndpoint).Port}";
            listener.Stop();
            var refused = await Resolve(Config(closedUrl)).ShowContractInfoAsync(NewCode());
            Assert.False(refused.Success);
            Assert.False(string.IsNullOrEmpty(refused.Msg));

            var notFound = await Resolve(Config(gateway.Url + "/missing")).CreatContractReturnAsync(Pdf(NewCode()), "B9");
            Assert.False(notFound.Success);
            Assert.Equal("404", notFound.Code);
        }
    }
}
