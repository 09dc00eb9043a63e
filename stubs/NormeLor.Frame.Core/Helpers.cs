// Stand-in for the host framework's helpers: JSON, request encryption, HTTP posts and tick checks.
using System.Security.Cryptography;
using System.Text;
using System.Text.Encodings.Web;
using System.Text.Json;
using NormeLor.Frame.Core.Common.Model;

namespace NormeLor.Frame.Core.Common.Helper
{
    public static class StringHelper
    {
        private static readonly JsonSerializerOptions Options = new() { Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping };

        public static string Serialize(object value)
        {
            return JsonSerializer.Serialize(value, value?.GetType() ?? typeof(object), Options);
        }
    }

    public static class EncryptServerHelper
    {
        private static Aes CreateAes(string key)
        {
            var aes = Aes.Create();
            aes.Key = SHA256.HashData(Encoding.UTF8.GetBytes(key ?? ""));
            return aes;
        }

        public static ReceiptEncryptModel ShowEncrypt(object value, string key)
        {
            using var aes = CreateAes(key);
            var cipher = aes.EncryptCbc(Encoding.UTF8.GetBytes(StringHelper.Serialize(value)), aes.IV);
            return new ReceiptEncryptModel { Data = Convert.ToBase64String(aes.IV.Concat(cipher).ToArray()) };
        }

        /// <summary>
        /// Returns default(T) when the model does not decrypt with the key into a T.
        /// </summary>
        public static T ResultEncrypt<T>(ReceiptEncryptModel model, string key)
        {
            try
            {
                using var aes = CreateAes(key);
                var bytes = Convert.FromBase64String(model.Data);
                var plain = aes.DecryptCbc(bytes.AsSpan(16), bytes.AsSpan(0, 16));
                return JsonSerializer.Deserialize<T>(plain, JsonSerializerOptions.Web);
            }
            catch (Exception)
            {
                return default;
            }
        }
    }

    public static class WebBaseTHelper
    {
        private static readonly HttpClient Client = new();

        public static async Task<ResultBaseTModel<T>> HttpClientPostAsync<T>(string url, string json)
        {
            var result = new ResultBaseTModel<T>();
            try
            {
                using var response = await Client.PostAsync(url, new StringContent(json, Encoding.UTF8, "application/json"));
                if (response.IsSuccessStatusCode)
                {
                    result.Value = JsonSerializer.Deserialize<T>(await response.Content.ReadAsStringAsync(), JsonSerializerOptions.Web);
                    result.Success = true;
                }
                else
                {
                    result.Code = ((int)response.StatusCode).ToString();
                    result.Msg = response.ReasonPhrase;
                }
            }
            catch (Exception ex)
            {
                result.Msg = ex.Message;
            }
            return result;
        }
    }

    public static class DayTimeHelper
    {
        /// <summary>
        /// True when ticks lie within the given minutes of DateTime.Now.Ticks, either side.
        /// </summary>
        public static bool CheckTicks(long ticks, int minutes)
        {
            var now = DateTime.Now.Ticks;
            var span = TimeSpan.FromMinutes(minutes).Ticks;
            return ticks >= now - span && ticks <= now + span;
        }
    }
}
