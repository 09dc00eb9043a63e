using System.ComponentModel;

namespace NormeLor.Service.Plugin.Fadada.DTO
{
    /// <summary>
    /// Batch create body; encrypted as a whole before posting. Key identifies the caller and
    /// TimeStamp is in DateTime ticks.
    /// </summary>
    public class ContractRequest
    {
        public string Key { get; set; }
        public long TimeStamp { get; set; }
        public string BatchAutomaticKey { get; set; }

        public IList<BatchDetailsModel> Details { get; set; }
    }
    /// <summary>
    /// Same fields as ContractRequest but with one detail, for the single-contract endpoint.
    /// </summary>
    public class ContractReturnRequest
    {
        public string Key { get; set; }
        public long TimeStamp { get; set; }
        public string BatchAutomaticKey { get; set; }

        public BatchDetailsModel Details { get; set; }
    }
    /// <summary>
    /// 合同签署详情
    /// </summary>  
    public class SigningInfoRequest
    {
        public string Key { get; set; }
        public long TimeStamp { get; set; }
        /// <summary>
        /// 原始合同编号
        /// </summary>
        [Description("原始合同编号")]
        public string OriginalContractCode { get; set; }
    }
    /// <summary>
    /// 批量创建合同提交
    /// </summary>  
    public class SigningTemplateRequest
    {
        /// <summary>
        /// Template batch body; each detail supplies Parameters to fill the gateway's template.
        /// </summary>
        public string Key { get; set; }
        public long TimeStamp { get; set; }
        public string BatchAutomaticKey { get; set; }

        public IList<ContractBatchTemplateModel> Details { get; set; }

    }
    /// <summary>
    /// 批量创建合同提交
    /// </summary>  
    public class SigningTemplateReturnRequest
    {
        /// <summary>
        /// Shared by the normal and demonstration single-template endpoints; only the URL and the
        /// ErpCode source differ.
        /// </summary>
        public string Key { get; set; }
        public long TimeStamp { get; set; }
        public string BatchAutomaticKey { get; set; }

        public ContractBatchTemplateModel Details { get; set; }

    }
    /// <summary>
    /// 批次单合同
    /// </summary>  
    public class ContractBatchTemplateModel
    {
        /// <summary>
        /// ERP编号
        /// </summary>
        [Description("ERP编号")]
        public string ErpCode { get; set; }
        /// <summary>
        /// 名称
        /// </summary>
        [Description("名称")]
        public string Title { get; set; }
        /// <summary>
        /// 接收电话
        /// </summary>
        [Description("接收电话")]
        public string Mobile { get; set; }
        /// <summary>
        /// 原始合同编号
        /// </summary>
        [Description("原始合同编号")]
        public string OriginalContractCode { get; set; }
        /// <summary>
        /// 参数
        /// </summary>
        public IDictionary<string, string> Parameters { get; set; }


    }
    /// <summary>
    /// 签署短信
    /// </summary>  
    public class ContractSmsRequest
    {
        /// <summary>
        /// No BatchAutomaticKey; SMS requests address contracts only by OriginalContractCode.
        /// </summary>
        public string Key { get; set; }
        public long TimeStamp { get; set; }


        public IList<BatchDetailsSmsModel> Details { get; set; }
    }
    /// <summary>
    /// 批次单合同
    /// </summary>  
    public class BatchDetailsModel
    {
        /// <summary>
        /// ERP编号
        /// </summary>
        [Description("ERP编号")]
        public string ErpCode { get; set; }
        /// <summary>
        /// 名称
        /// </summary>
        [Description("名称")]
        public string Title { get; set; }

        /// <summary>
        /// 网络地址
        /// </summary>
        [Description("网络地址")]
        public string PdfWebUrl { get; set; }
        /// <summary>
        /// 原始合同编号
        /// </summary>
        [Description("原始合同编号")]
        public string OriginalContractCode { get; set; }

    }
    /// <summary>
    /// 批次单合同
    /// </summary>  
    public class BatchDetailsSmsModel
    {
        /// <summary>
        /// 原始合同编号
        /// </summary>
        [Description("原始合同编号")]
        public string OriginalContractCode { get; set; }
        /// <summary>
        /// 状态
        /// 0=已签署
        /// 2=已过期
        /// 1=待签署
        /// 3=已退回
        /// 4=已取消 
        /// 6=未短信
        /// </summary>
        public int Status { get; set; }
        /// <summary>
        /// 生成人
        /// </summary>
        [Description("生成人")]
        public string GenerateName { get; set; }

    }

    /// <summary>
    /// 合同合同回调
    /// </summary>  
    public class SigningReply
    {
        /// <summary>
        /// Ticks from the sender; ShowContract rejects negative values as a decryption failure and
        /// checks the rest for freshness.
        /// </summary>
        public long TimeStamp { get; set; }
        /// <summary>
        /// 状态
        /// 0=已签署
        /// 1=待签署
        /// 2=已过期
        /// 3=已退回
        /// 4=已取消 
        /// </summary>
        public int Status { get; set; }
        /// <summary>
        /// Returned to the caller as-is after a callback passes the timestamp check.
        /// </summary>
        public IList<ContractSigningModel> Details { get; set; }

    }
    /// <summary>
    /// 合同合同回调
    /// </summary>  
    public class ContractSigningModel
    {
        /// <summary>
        /// 网络地址
        /// </summary>
        [Description("网络地址")]
        public string PdfWebUrl { get; set; }

        /// <summary>
        /// 状态
        /// 0=已签署
        /// 1=待签署
        /// 2=已过期
        /// 3=已退回
        /// 4=已取消 
        /// </summary>
        public int Status { get; set; }
        /// <summary>
        /// 原始合同编号
        /// </summary>
        [Description("原始合同编号")]
        public string OriginalContractCode { get; set; }
    }
    /// <summary>
    /// 创建合同作废
    /// </summary>  
    public class CancellationRequest
    {
        /// <summary>
        /// Details is a list, but the service only ever sends one entry.
        /// </summary>
        public string Key { get; set; }
        public long TimeStamp { get; set; }


        public IList<BatchDetailsCancellationModel> Details { get; set; }
    }
    /// <summary>
    /// 作废详情
    /// </summary>  
    public class BatchDetailsCancellationModel
    {
        /// <summary>
        /// 原始合同编号
        /// </summary>
        [Description("原始合同编号")]
        public string OriginalContractCode { get; set; }
        /// <summary>
        /// 状态
        /// 0=已签署
        /// 2=已过期
        /// 1=待签署
        /// 3=已退回
        /// 4=已取消
        /// 6=未短信
        /// </summary>
        public int Status { get; set; }
        /// <summary>
        /// 生成人
        /// </summary>
        [Description("生成人")]
        public string GenerateName { get; set; }
        /// <summary>
        /// 备注
        /// </summary>
        [Description("备注")]
        public string Remarks { get; set; }
    }
    /// <summary>
    /// Loaded from config/Fadada.json.
    /// </summary>
    public class FadadaConfig
    {
        /// <summary>
        /// Sent in clear inside each encrypted request body; EncryptKey is used for encrypting
        /// requests and decrypting callbacks.
        /// </summary>
        public string Key { get; set; }
        public string EncryptKey { get; set; }

        /// <summary>
        /// Base address of the gateway; every endpoint path is appended to it by plain string
        /// concatenation.
        /// </summary>
        public string ContractReturnUrl { get; set; }
        /// <summary>
        /// IsAuthorize together with AuthorizeSent = false stops every outgoing call and returns a
        /// fake success.
        /// </summary>
        public bool IsAuthorize { get; set; }
        /// <summary>
        /// Only consulted when IsAuthorize is true; when both are true, requests are sent with
        /// ErpCode and PdfWebUrl overrides applied.
        /// </summary>
        public bool AuthorizeSent { get; set; }
        /// <summary>
        /// When non-empty and IsAuthorize is on, this replaces the ErpCode of every contract sent
        /// by the create methods.
        /// </summary>
        public string ErpCode { get; set; }
        /// <summary>
        /// 示范合同编号
        /// </summary>
        public string DisplayErpCode { get; set; }
        /// <summary>
        /// When non-empty and IsAuthorize is on, this replaces the PdfWebUrl of non-template
        /// contracts.
        /// </summary>
        public string PdfWebUrl { get; set; }

    }
}
