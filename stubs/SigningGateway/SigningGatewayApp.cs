// Stand-in for the signing gateway: decrypts the plug-in's eight posts with EncryptKey, checks Key
// and TimeStamp, and keeps the contracts in memory by OriginalContractCode.
using NormeLor.Frame.Core.Common.Helper;
using NormeLor.Frame.Core.Common.Model;
using NormeLor.Service.Plugin.Fadada.DTO;

namespace SigningGateway
{
    public class StoredContract
    {
        public string OriginalContractCode { get; set; }
        public string BatchAutomaticKey { get; set; }
        public string ErpCode { get; set; }
        public string Title { get; set; }
        public string PdfWebUrl { get; set; }
        public string Mobile { get; set; }
        public IDictionary<string, string> Parameters { get; set; }
        /// <summary>
        /// 1=待签署, 4=已取消
        /// </summary>
        public int Status { get; set; }
        /// <summary>
        /// Status carried by the last signing SMS request.
        /// </summary>
        public int? SmsStatus { get; set; }
        public string Remarks { get; set; }
    }

    public static class SigningGatewayApp
    {
        public static WebApplication Create(FadadaConfig config, string url)
        {
            var app = WebApplication.CreateSlimBuilder().Build();
            app.Urls.Add(url);
            var store = new Dictionary<string, StoredContract>();
            var signing = app.MapGroup("/Signing");

            signing.MapPost("/ContractGeneration", (ReceiptEncryptModel body) => Handle<ContractRequest>(body, config, store,
                r => Save(store, r.BatchAutomaticKey, r.Details.Select(FromPdf))));
            signing.MapPost("/ContractGenerationReturn", (ReceiptEncryptModel body) => Handle<ContractReturnRequest>(body, config, store,
                r => Save(store, r.BatchAutomaticKey, [FromPdf(r.Details)])));
            signing.MapPost("/ContractGenerationTemplate", (ReceiptEncryptModel body) => Handle<SigningTemplateRequest>(body, config, store,
                r => Save(store, r.BatchAutomaticKey, r.Details.Select(FromTemplate))));
            signing.MapPost("/ContractGenerationTemplateReturn", (ReceiptEncryptModel body) => Handle<SigningTemplateReturnRequest>(body, config, store,
                r => Save(store, r.BatchAutomaticKey, [FromTemplate(r.Details)])));
            signing.MapPost("/CreateTemplateDisplayContractReturn", (ReceiptEncryptModel body) => Handle<SigningTemplateReturnRequest>(body, config, store,
                r => Save(store, r.BatchAutomaticKey, [FromTemplate(r.Details)])));

            signing.MapPost("/ContractSms", (ReceiptEncryptModel body) => Handle<ContractSmsRequest>(body, config, store, r =>
            {
                var unknown = Unknown(store, r.Details.Select(d => d.OriginalContractCode));
                if (unknown != null)
                {
                    return unknown;
                }
                foreach (var item in r.Details)
                {
                    store[item.OriginalContractCode].SmsStatus = item.Status;
                }
                return new ResultBaseModel { Success = true, Msg = $"已发送{r.Details.Count}条短信" };
            }));
            signing.MapPost("/ContractCancellation", (ReceiptEncryptModel body) => Handle<CancellationRequest>(body, config, store, r =>
            {
                var unknown = Unknown(store, r.Details.Select(d => d.OriginalContractCode));
                if (unknown != null)
                {
                    return unknown;
                }
                foreach (var item in r.Details)
                {
                    store[item.OriginalContractCode].Status = 4;
                    store[item.OriginalContractCode].Remarks = item.Remarks;
                }
                return new ResultBaseModel { Success = true, Msg = $"已作废{r.Details.Count}份合同" };
            }));
            signing.MapPost("/ContractInfo", (ReceiptEncryptModel body) => Handle<SigningInfoRequest>(body, config, store, r =>
                Unknown(store, [r.OriginalContractCode])
                ?? new ResultBaseModel { Success = true, Msg = StringHelper.Serialize(store[r.OriginalContractCode]) }));
            return app;
        }

        /// <summary>
        /// Every request type carries Key and TimeStamp, read here through dynamic binding.
        /// </summary>
        private static ResultBaseModel Handle<T>(ReceiptEncryptModel body, FadadaConfig config, object gate, Func<T, ResultBaseModel> action) where T : class
        {
            dynamic request = EncryptServerHelper.ResultEncrypt<T>(body, config.EncryptKey);
            if (request == null)
            {
                return new ResultBaseModel { Msg = "解密失败!" };
            }
            if (request.Key != config.Key)
            {
                return new ResultBaseModel { Msg = "Key错误!" };
            }
            if (!DayTimeHelper.CheckTicks(request.TimeStamp, 10))
            {
                return new ResultBaseModel { Msg = "时间超时" };
            }
            lock (gate)
            {
                return action((T)request);
            }
        }

        private static ResultBaseModel Save(Dictionary<string, StoredContract> store, string batchAutomaticKey, IEnumerable<StoredContract> contracts)
        {
            var count = 0;
            foreach (var contract in contracts)
            {
                contract.BatchAutomaticKey = batchAutomaticKey;
                contract.Status = 1;
                store[contract.OriginalContractCode] = contract;
                count++;
            }
            return new ResultBaseModel { Success = true, Msg = $"已创建{count}份合同" };
        }

        private static ResultBaseModel Unknown(Dictionary<string, StoredContract> store, IEnumerable<string> codes)
        {
            var unknown = codes.Where(code => code == null || !store.ContainsKey(code)).ToList();
            return unknown.Count == 0 ? null : new ResultBaseModel { Msg = $"合同不存在:{string.Join(",", unknown)}" };
        }

        private static StoredContract FromPdf(BatchDetailsModel detail) => new()
        {
            OriginalContractCode = detail.OriginalContractCode,
            ErpCode = detail.ErpCode,
            Title = detail.Title,
            PdfWebUrl = detail.PdfWebUrl,
        };

        private static StoredContract FromTemplate(ContractBatchTemplateModel detail) => new()
        {
            OriginalContractCode = detail.OriginalContractCode,
            ErpCode = detail.ErpCode,
            Title = detail.Title,
            Mobile = detail.Mobile,
            Parameters = detail.Parameters,
        };
    }
}
