/*
 * Builds signing requests for a remote contract service and posts them, and reads that service's
 * signing callbacks. Each outgoing method follows the same path. It fills a request with the
 * configured Key and the current local ticks. If IsAuthorize is on and AuthorizeSent is off, it
 * returns early without a call. When IsAuthorize is on, some methods overwrite fields with
 * configured test values. The request then goes through EncryptServerHelper.ShowEncrypt with
 * EncryptKey, is serialized, and is posted to ContractReturnUrl plus a fixed route. ShowContract
 * works the other way: it turns an incoming callback back into a SigningReply and checks its
 * timestamp. All settings come from the single FadadaConfig read in the constructor.
 */
using Microsoft.Extensions.Logging;
using NormeLor.Frame.Core.Common.Helper;
using NormeLor.Frame.Core.Common.Model;
using NormeLor.Frame.Core.Services;
using NormeLor.Service.Plugin.Config;
using NormeLor.Service.Plugin.Fadada.DTO;
using NormeLor.Service.Plugin.Caches;

namespace NormeLor.Service.Plugin.Fadada.Implementation
{
    /// <summary>
    /// 合同相关服务
    /// </summary>
    public class ContractService : ServiceBase, IContractService
    {
        private readonly IRedisCachesService redisCachesService;
        private readonly ILogger _logger;
        private readonly IConfigServerice configServerice;
        /// <summary>
        /// Read once in the constructor and never reloaded, so a change to the config file only
        /// reaches new instances of this service.
        /// </summary>
        private readonly FadadaConfig fadadaConfig;
        /// <summary>
        /// Each route is appended to fadadaConfig.ContractReturnUrl by plain concatenation with no
        /// separator handling. A base value that ends in "/" therefore produces a "//" in the
        /// posted URL.
        /// </summary>
        private readonly string ContractUrl = $"/Signing/ContractGeneration";
        private readonly string ContractReturnUrl = $"/Signing/ContractGenerationReturn";
        private readonly string ContractTemplateUrl = $"/Signing/ContractGenerationTemplate";
        private readonly string ContractTemplateReturnUrl = $"/Signing/ContractGenerationTemplateReturn";
        private readonly string ContractTemplateDisplayReturnUrl = $"/Signing/CreateTemplateDisplayContractReturn";

        private readonly string ContractSmsUrl = $"/Signing/ContractSms";
        private readonly string ContractCancellationUrl = $"/Signing/ContractCancellation";
        private readonly string ContractInfoUrl = $"/Signing/ContractInfo";

        /// <summary>
        /// 构造函数
        /// </summary>
        public ContractService(ILoggerFactory loggerFactory, IConfigServerice _configServerice, IRedisCachesService _redisCachesService)
        {
            redisCachesService = _redisCachesService;
            // The log category is the interface type, not ContractService.
            _logger = loggerFactory.CreateLogger<IContractService>();
            configServerice = _configServerice;
            // Every ContractService instance calls ReadConfig again. Because the service is
            // registered as transient, this happens on each resolution.
            fadadaConfig = configServerice.ReadConfig<FadadaConfig>("config/Fadada.json");
        }
        /// <summary>
        /// 批量创建合同提交
        /// </summary>
        public async Task<ResultBaseModel> CreatContractAsync(IList<BatchDetailsModel> batchDetails,string BatchAutomaticKey)
        {
            var result = new ResultBaseModel();
            
            
            // Details holds the caller's own list, so any later change to its items here is also
            // seen by the caller. TimeStamp is DateTime.Now.Ticks: local time in 100-nanosecond
            // units, the same stamp used by every request built in this class.
            var Info = new ContractRequest()
            {
                Details = batchDetails,
                TimeStamp = DateTime.Now.Ticks,
                Key = fadadaConfig.Key,
                BatchAutomaticKey = BatchAutomaticKey,
            };
            // Debug mode. When IsAuthorize is set but AuthorizeSent is not, the method reports
            // Success with a notice and posts nothing. This check runs before any field is
            // overwritten, so the caller's items stay untouched.
            if (fadadaConfig.IsAuthorize && !fadadaConfig.AuthorizeSent)
            {
                result.Success = true;
                result.Msg = $"调试模式,不发送!";
                return result;
            }
            // With IsAuthorize and AuthorizeSent both true, every item has its ErpCode and
            // PdfWebUrl replaced by the configured values. A value is replaced only when its
            // configured counterpart is non-empty. An empty list passes through unchanged, and a
            // null list makes the foreach throw.
            if (fadadaConfig.IsAuthorize)
            {
                foreach (var item in Info.Details)
                {
                    if (!string.IsNullOrEmpty(fadadaConfig.ErpCode))
                    {
                        item.ErpCode = fadadaConfig.ErpCode;
                    }
                    if (!string.IsNullOrEmpty(fadadaConfig.PdfWebUrl))
                    {
                        item.PdfWebUrl = fadadaConfig.PdfWebUrl;
                    }
                }
            }
            // The request object goes through ShowEncrypt first, and only the returned value is
            // serialized into the posted body.
            var info = StringHelper.Serialize(EncryptServerHelper.ShowEncrypt(Info, fadadaConfig.EncryptKey));
            var Url = fadadaConfig.ContractReturnUrl + ContractUrl;
            // On a successful call, result becomes the remote service's own ResultBaseModel, so
            // its Success, Msg and Code are passed back as they are. On failure, only Msg and Code
            // are copied onto the fresh local result.
            var response = await WebBaseTHelper.HttpClientPostAsync<ResultBaseModel>(Url, info);
            if (response.Success)
            {
                result = response.Value;
            }
            else
            {
                // Logs the request as built before ShowEncrypt, together with the whole failed
                // response and the target URL.
                _logger.LogError($"ContractService-CreatContractAsync:Info:{StringHelper.Serialize(Info)},reqlyRetun:{StringHelper.Serialize(response)},Url:{Url}");
                result.Msg = response.Msg;
                result.Code = response.Code;
            }
            return result;
        }
        /// <summary>
        /// 批量创建合同单个回传提交
        /// </summary>
        public async Task<ResultBaseModel> CreatContractReturnAsync(BatchDetailsModel batchDetail,string BatchAutomaticKey)
        {
            var result = new ResultBaseModel();


            var Info = new ContractReturnRequest()
            {
                Details = batchDetail,
                TimeStamp = DateTime.Now.Ticks,
                Key = fadadaConfig.Key,
                BatchAutomaticKey = BatchAutomaticKey,
            };
            // Same debug short-circuit as the batch version; returns before the single detail can
            // be changed.
            if (fadadaConfig.IsAuthorize && !fadadaConfig.AuthorizeSent)
            {
                result.Success = true;
                result.Msg = $"调试模式,不发送!";
                return result;
            }
            // Works on one object instead of a loop. A null batchDetail throws here, but only when
            // IsAuthorize is on.
            if (fadadaConfig.IsAuthorize)
            {
                if (!string.IsNullOrEmpty(fadadaConfig.ErpCode))
                {
                    Info.Details.ErpCode = fadadaConfig.ErpCode;
                }
                if (!string.IsNullOrEmpty(fadadaConfig.PdfWebUrl))
                {
                    Info.Details.PdfWebUrl = fadadaConfig.PdfWebUrl;
                }
            }
            var info = StringHelper.Serialize(EncryptServerHelper.ShowEncrypt(Info, fadadaConfig.EncryptKey));
            var Url = fadadaConfig.ContractReturnUrl + ContractReturnUrl;
            var response = await WebBaseTHelper.HttpClientPostAsync<ResultBaseModel>(Url, info);
            if (response.Success)
            {
                result = response.Value;
            }
            else
            {
                _logger.LogError($"ContractService-CreatContractReturnAsync:Info:{StringHelper.Serialize(Info)},reqlyRetun:{StringHelper.Serialize(response)},Url:{Url}");
                result.Msg = response.Msg;
                result.Code = response.Code;
            }
            return result;
        }

        /// <summary>
        /// 批量创建合同提交
        /// </summary>
        public async Task<ResultBaseModel> CreatContractTemplateAsync(IList<ContractBatchTemplateModel> batchDetails, string BatchAutomaticKey)
        {
            var result = new ResultBaseModel();


            var Info = new SigningTemplateRequest()
            {
                Details = batchDetails,
                TimeStamp = DateTime.Now.Ticks,
                Key = fadadaConfig.Key,
                BatchAutomaticKey = BatchAutomaticKey,
            };
            if (fadadaConfig.IsAuthorize && !fadadaConfig.AuthorizeSent)
            {
                result.Success = true;
                result.Msg = $"调试模式,不发送!";
                return result;
            }
            // The template model has no PdfWebUrl, so only ErpCode is replaced. Each item's
            // Parameters dictionary is sent as given.
            if (fadadaConfig.IsAuthorize)
            {
                foreach (var item in Info.Details)
                {
                    if (!string.IsNullOrEmpty(fadadaConfig.ErpCode))
                    {
                        item.ErpCode = fadadaConfig.ErpCode;
                    }
                }
            }
            var info = StringHelper.Serialize(EncryptServerHelper.ShowEncrypt(Info, fadadaConfig.EncryptKey));
            var Url = fadadaConfig.ContractReturnUrl + ContractTemplateUrl;
            var response = await WebBaseTHelper.HttpClientPostAsync<ResultBaseModel>(Url, info);
            if (response.Success)
            {
                result = response.Value;
            }
            else
            {
                _logger.LogError($"ContractService-CreatContractAsync:Info:{StringHelper.Serialize(Info)},reqlyRetun:{StringHelper.Serialize(response)},Url:{Url}");
                result.Msg = response.Msg;
                result.Code = response.Code;
            }
            return result;
        }

        /// <summary>
        /// 批量创建合同单个回传提交
        /// </summary>
        public async Task<ResultBaseModel> CreatContractTemplateReturnAsync(ContractBatchTemplateModel batchDetail, string BatchAutomaticKey)
        {
            var result = new ResultBaseModel();


            var Info = new SigningTemplateReturnRequest()
            {
                Details = batchDetail,
                TimeStamp = DateTime.Now.Ticks,
                Key = fadadaConfig.Key,
                BatchAutomaticKey = BatchAutomaticKey,
            };
            if (fadadaConfig.IsAuthorize && !fadadaConfig.AuthorizeSent)
            {
                result.Success = true;
                result.Msg = $"调试模式,不发送!";
                return result;
            }
            // Both conditions are folded into one test. With an empty configured ErpCode the
            // caller's code is kept, even when IsAuthorize is on.
            if (fadadaConfig.IsAuthorize && !string.IsNullOrEmpty(fadadaConfig.ErpCode))
            {
                Info.Details.ErpCode = fadadaConfig.ErpCode;
            }
            var info = StringHelper.Serialize(EncryptServerHelper.ShowEncrypt(Info, fadadaConfig.EncryptKey));
            var Url = fadadaConfig.ContractReturnUrl + ContractTemplateReturnUrl;
            var response = await WebBaseTHelper.HttpClientPostAsync<ResultBaseModel>(Url, info);
            if (response.Success)
            {
                result = response.Value;
            }
            else
            {
                _logger.LogError($"ContractService-CreatContractTemplateReturnAsync:Info:{StringHelper.Serialize(Info)},reqlyRetun:{StringHelper.Serialize(response)},Url:{Url}");
                result.Msg = response.Msg;
                result.Code = response.Code;
            }
            return result;
        }

        
        #region 参考示范合同生成服务
        /// <summary>
        /// 批量创建合同单个回传提交
        /// </summary>
        public async Task<ResultBaseModel> CreatContractTemplateDisplayReturnAsync(ContractBatchTemplateModel batchDetail, string BatchAutomaticKey)
        {
            var result = new ResultBaseModel();


            // Reuses SigningTemplateReturnRequest, so the body has the same shape as
            // CreatContractTemplateReturnAsync. Only the route and the override source differ.
            var Info = new SigningTemplateReturnRequest()
            {
                Details = batchDetail,
                TimeStamp = DateTime.Now.Ticks,
                Key = fadadaConfig.Key,
                BatchAutomaticKey = BatchAutomaticKey,
            };
            if (fadadaConfig.IsAuthorize && !fadadaConfig.AuthorizeSent)
            {
                result.Success = true;
                result.Msg = $"调试模式,不发送!";
                return result;
            }
            // Overrides with DisplayErpCode instead of ErpCode. This lets the reference-contract
            // route use its own template code under IsAuthorize.
            if (fadadaConfig.IsAuthorize && !string.IsNullOrEmpty(fadadaConfig.DisplayErpCode))
            {
                Info.Details.ErpCode = fadadaConfig.DisplayErpCode;
            }
            var info = StringHelper.Serialize(EncryptServerHelper.ShowEncrypt(Info, fadadaConfig.EncryptKey));
            var Url = fadadaConfig.ContractReturnUrl + ContractTemplateDisplayReturnUrl;
            var response = await WebBaseTHelper.HttpClientPostAsync<ResultBaseModel>(Url, info);
            if (response.Success)
            {
                result = response.Value;
            }
            else
            {
                _logger.LogError($"ContractService-CreatContractTemplateDisplayReturnAsync:Info:{StringHelper.Serialize(Info)},reqlyRetun:{StringHelper.Serialize(response)},Url:{Url}");
                result.Msg = response.Msg;
                result.Code = response.Code;
            }
            return result;
        }
        #endregion

        /// <summary>
        /// 合同签署回调解密
        /// </summary>
        public ResultBaseTModel<IList<ContractSigningModel>> ShowContract(ReceiptEncryptModel encrypt)
        {
            var result = new ResultBaseTModel<IList<ContractSigningModel>>();
            // Turns the callback payload back into a SigningReply using the same EncryptKey used
            // for outgoing requests.
            var reply = EncryptServerHelper.ResultEncrypt<SigningReply>(encrypt, fadadaConfig.EncryptKey);
            // A null reply, or a negative TimeStamp, counts as a failed decryption. A TimeStamp of
            // 0 passes this test and goes on to the age check.
            if (reply != null && reply.TimeStamp >= 0)
            {
                // CheckTicks is given the reply's ticks and 10. When it rejects them, the method
                // returns with the timeout message and Success left unset.
                if (!DayTimeHelper.CheckTicks(reply.TimeStamp, 10))
                {
                    result.Msg = "时间超时";
                    return result;
                }
                result.Success = true;
                // Only the per-contract Details are returned. The reply's top-level Status is not
                // passed on.
                result.Value = reply.Details;
                
            }
            else
            {
                result.Msg = $"解密失败!";
            }
            
            return result;
        }
        /// <summary>
        /// 签署短信
        /// </summary>
        public async Task<ResultBaseModel> CreatContractSmsAsync(IList<BatchDetailsSmsModel> batchDetails)
        {
            var result = new ResultBaseModel();
            var Info = new ContractSmsRequest()
            {
                Details = batchDetails,
                TimeStamp = DateTime.Now.Ticks,
                Key = fadadaConfig.Key,
            };
            // The debug return comes before the status rewrite below, so in debug mode the
            // caller's items keep their original Status.
            if (fadadaConfig.IsAuthorize && !fadadaConfig.AuthorizeSent)
            {
                result.Success = true;
                result.Msg = $"调试模式,不发送!";
                return result;
            }
            // Runs whether or not IsAuthorize is set. Any item with Status 2 is sent as 6, and
            // other values pass through unchanged. The change is made on the caller's objects.
            foreach (var item in Info.Details)
            {
                if (item.Status == 2)
                {
                    item.Status = 6;
                }
            }
            var info = StringHelper.Serialize(EncryptServerHelper.ShowEncrypt(Info, fadadaConfig.EncryptKey));
            var Url = fadadaConfig.ContractReturnUrl + ContractSmsUrl;
            var response = await WebBaseTHelper.HttpClientPostAsync<ResultBaseModel>(Url, info);
            if (response.Success)
            {
                result = response.Value;
            }
            else
            {
                _logger.LogError($"ContractService-CreatContractSmsAsync:Info:{StringHelper.Serialize(Info)},reqlyRetun:{StringHelper.Serialize(response)},Url:{Url}");
                result.Msg = response.Msg;
                result.Code = response.Code;
            }
            return result;
        }
        /// <summary>
        /// 批量创建合同作废
        /// </summary>
        public async Task<ResultBaseModel> CreatContractCancellationAsync(BatchDetailsCancellationModel batchDetails)
        {
            var result = new ResultBaseModel();
            // The single cancellation is wrapped in a one-element list, because
            // CancellationRequest only carries a list of details.
            var Info = new CancellationRequest()
            {
                Details = new List<BatchDetailsCancellationModel>() { batchDetails },
                TimeStamp = DateTime.Now.Ticks,
                Key = fadadaConfig.Key,
            };
            if (fadadaConfig.IsAuthorize && !fadadaConfig.AuthorizeSent)
            {
                result.Success = true;
                result.Msg = $"调试模式,不发送!";
                return result;
            }
            // Unlike the create methods, nothing here is overwritten under IsAuthorize. The
            // caller's detail is sent exactly as given.
            var info = StringHelper.Serialize(EncryptServerHelper.ShowEncrypt(Info, fadadaConfig.EncryptKey));
            var Url = fadadaConfig.ContractReturnUrl + ContractCancellationUrl;
            var response = await WebBaseTHelper.HttpClientPostAsync<ResultBaseModel>(Url, info);
            if (response.Success)
            {
                result = response.Value;
            }
            else
            {
                _logger.LogError($"ContractService-CreatContractCancellationAsync:Info:{StringHelper.Serialize(Info)},reqlyRetun:{StringHelper.Serialize(response)},Url:{Url}");
                result.Msg = response.Msg;
                result.Code = response.Code;
            }
            return result;
        }

        /// <summary>
        /// 合同签署详情
        /// </summary>
        public async Task<ResultBaseModel> ShowContractInfoAsync(string OriginalContractCode)
        {
            var result = new ResultBaseModel();
            // Sends only the contract code with Key and TimeStamp, with no batch key and no config
            // overrides.
            var Info = new SigningInfoRequest()
            {
                OriginalContractCode = OriginalContractCode,
                TimeStamp = DateTime.Now.Ticks,
                Key = fadadaConfig.Key,
            };
            if (fadadaConfig.IsAuthorize && !fadadaConfig.AuthorizeSent)
            {
                result.Success = true;
                result.Msg = $"调试模式,不发送!";
                return result;
            }
            var info = StringHelper.Serialize(EncryptServerHelper.ShowEncrypt(Info, fadadaConfig.EncryptKey));
            var Url = fadadaConfig.ContractReturnUrl + ContractInfoUrl;
            var response = await WebBaseTHelper.HttpClientPostAsync<ResultBaseModel>(Url, info);
            if (response.Success)
            {
                // Whatever the remote service returns as ResultBaseModel is passed back unchanged,
                // so any contract details come only in that model's fields.
                result = response.Value;
            }
            else
            {
                _logger.LogError($"ContractService-CreatContractInfoAsync:Info:{StringHelper.Serialize(Info)},reqlyRetun:{StringHelper.Serialize(response)},Url:{Url}");
                result.Msg = response.Msg;
                result.Code = response.Code;
            }
            return result;
        }

    }
}
