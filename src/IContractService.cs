/*
 * Declares the plugin's contract operations as an interface with no shared state. Every member but
 * ShowContract returns a Task of ResultBaseModel, so callers await it and inspect the result
 * object rather than receiving the data itself.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using NormeLor.Frame.Core.Common.Model;
using NormeLor.Service.Plugin.Fadada.DTO;

namespace NormeLor.Service.Plugin.Fadada
{
    public interface IContractService
    {
        /// <summary>
        /// The list form takes many records; the Return form below takes one record with the same
        /// key argument.
        /// </summary>
        Task<ResultBaseModel> CreatContractAsync(IList<BatchDetailsModel> batchDetails, string BatchAutomaticKey);
        Task<ResultBaseModel> CreatContractReturnAsync(BatchDetailsModel batchDetail, string BatchAutomaticKey);
        Task<ResultBaseModel> CreatContractTemplateAsync(IList<ContractBatchTemplateModel> batchDetails, string BatchAutomaticKey);
        Task<ResultBaseModel> CreatContractTemplateReturnAsync(ContractBatchTemplateModel batchDetail, string BatchAutomaticKey);

        Task<ResultBaseModel> CreatContractTemplateDisplayReturnAsync(ContractBatchTemplateModel batchDetail, string BatchAutomaticKey);
        /// <summary>
        /// The only synchronous member; it turns one encrypted receipt into a typed list of signing
        /// records.
        /// </summary>
        ResultBaseTModel<IList<ContractSigningModel>> ShowContract(ReceiptEncryptModel encrypt);
        Task<ResultBaseModel> CreatContractSmsAsync(IList<BatchDetailsSmsModel> batchDetails);
        Task<ResultBaseModel> CreatContractCancellationAsync(BatchDetailsCancellationModel batchDetails);
        Task<ResultBaseModel> ShowContractInfoAsync(string OriginalContractCode);
    }
}
