/*
 * Holds the device's WS API key, loaded by RefreshAsync and written back by SaveAsync. Until a
 * refresh succeeds, the getters return empty strings and every setter and SetValidWindowInMinutes
 * does nothing. It also creates new random access and secret id strings.
 */
using System;
using System.Globalization;
using System.Net.Http;
using System.Security.Cryptography;
using System.Text;
using System.Threading.Tasks;
using NationalInstruments.Security.Authentication.Client;
using NationalInstruments.WebConfiguration.Model.WebServiceManagement;

namespace NationalInstruments.WebConfiguration.Model.WebServerConfiguration
{
    public class NIApiKeyConfiguration : IApiKeyConfiguration
    {
        private readonly HttpClient _httpClient;
        private WSAPIKey _apiKey;

        public NIApiKeyConfiguration(HttpClient httpClient)
        {
            _httpClient = httpClient;
        }

        public virtual string AccessId
        {
            get => _apiKey?.SerializedAccessId ?? string.Empty;
            set
            {
                if (_apiKey != null)
                    _apiKey.SerializedAccessId = value;
            }
        }

        public virtual string SecretId
        {
            get => _apiKey?.SerializedSecretId ?? string.Empty;
            set
            {
                if (_apiKey != null)
                    _apiKey.SerializedSecretId = value;
            }
        }

        /// <summary>
        /// The fractional part is truncated, so a 90.5-minute window shows as "90", formatted in
        /// the current culture.
        /// </summary>
        public virtual string ValidWindowInMinutes => _apiKey == null ? string.Empty : ((int)_apiKey.ValidTimestampWindow.TotalMinutes).ToString(CultureInfo.CurrentCulture);

        public async Task RefreshAsync()
        {
            // If GetKeyAsync throws, the assignment never happens and any earlier key stays in
            // place.
            _apiKey = await WSAPIKey.GetKeyAsync(NIAuthenticator.Instance, _httpClient);
        }

        public Task SaveAsync()
        {
            // With no loaded key nothing is sent and a completed task is returned.
            return _apiKey == null ? Task.CompletedTask : _apiKey.SetKeyAsync(NIAuthenticator.Instance, _httpClient);
        }

        public void SetValidWindowInMinutes(int minutes)
        {
            if (_apiKey != null)
                _apiKey.ValidTimestampWindow = TimeSpan.FromMinutes(minutes);
        }

        public string GenerateAccessId()
        {
            return GenerateId(5);
        }

        public string GenerateSecretId()
        {
            return GenerateId(10);
        }

        private string GenerateId(int size)
        {
            // The size only scales the random input: 5 gives 20480 bytes and 10 gives 40960.
            // Either way the 32-byte SHA-256 digest encodes to 44 base64 characters, which is the
            // length WSAPIKey.GetKeyAsync checks for.
            var bytes = new byte[1024 * size * 4];
            new RNGCryptoServiceProvider().GetBytes(bytes);
            return Convert.ToBase64String(new SHA256Managed().ComputeHash(bytes));
        }
    }
}
