// Stand-in for the host framework's result and receipt models.
namespace NormeLor.Frame.Core.Common.Model
{
    public class ResultBaseModel
    {
        public bool Success { get; set; }
        public string Msg { get; set; }
        public string Code { get; set; }
    }

    public class ResultBaseTModel<T> : ResultBaseModel
    {
        public T Value { get; set; }
    }

    /// <summary>
    /// Encrypted body: Base64 of the AES IV followed by the cipher text.
    /// </summary>
    public class ReceiptEncryptModel
    {
        public string Data { get; set; }
    }
}
