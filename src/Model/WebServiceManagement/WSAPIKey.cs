/*
 * Represents a WS API key, signs HTTP requests with it, and reads or writes it on the device
 * through the LVWSSysAdmin/WSAPIKey endpoint. Transfers carry "access:secret:seconds" encrypted
 * with AES-CBC. The AES key is the SHA-256 of a key from the authenticator: the session key when
 * logged in, otherwise a temporary key from an encrypted channel. The encrypted body is prefixed
 * by a random IV, and both directions use the same layout.
 */
using NationalInstruments.Security.Authentication.Client;
using Org.BouncyCastle.Crypto.IO;
using Org.BouncyCastle.Crypto.Parameters;
using Org.BouncyCastle.Security;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Net.Http;
using System.Security.Cryptography;
using System.Text;
using System.Threading.Tasks;
namespace NationalInstruments.WebConfiguration.Model.WebServiceManagement
{
    /// <summary>
    /// A class containing properties of a WS API key.
    /// </summary>
    public class WSAPIKey
    {
        /// <summary>
        /// A 32-byte SHA-256 digest encodes to ceil(32/3)*4 = 44 base64 characters.
        /// </summary>
        public const int SHA256Base64HashLength = 44;
        /// <summary>
        /// The raw bytes used by SignRequest are fixed at construction. Assigning
        /// SerializedAccessId or SerializedSecretId later changes only what SetKeyAsync sends.
        /// </summary>
        private byte[] AccessID { get; }
        private byte[] SecretID { get; }
        public string SerializedAccessId { get; set; }
        public string SerializedSecretId { get; set; }
        public TimeSpan ValidTimestampWindow { get; set; }

        public WSAPIKey(byte[] accessId, byte[] secretId, TimeSpan validTimestampWindow)
        {
            if (accessId == null)
                throw new ArgumentException(@"The access ID cannot be NULL.");

            AccessID = accessId;

            if (secretId == null)
                throw new ArgumentException(@"The secret ID cannot be NULL.");

            SecretID = secretId;
            ValidTimestampWindow = validTimestampWindow;
        }

        public void SignRequest(HttpRequestMessage request)
        {
            // Passing null content selects the NIWS scheme, and the local time is converted to
            // UTC.
            SignRequest(request, null, Encoding.UTF8, DateTime.Now);
        }

        public void SignRequest(HttpRequestMessage request, string content, Encoding encoding, DateTime signTime)
        {
            var now = signTime.ToUniversalTime();
            // The Z is a literal suffix after the UTC time. The same string is sent in X-NI-DATE
            // so the server can rebuild the signed text.
            string dateHeader = now.ToString("yyyy-MM-dd HH:mm:ssZ",
                                             CultureInfo.InvariantCulture);

            // build access string to be sha256 hashed
            var b64AccessId = Convert.ToBase64String(AccessID);
            var b64SecretId = Convert.ToBase64String(SecretID);

            // The secret never enters the signed text directly, only the lowercase hex MD5 of its
            // base64 form.
            var hash = MD5Core.GetHash(b64SecretId, Encoding.UTF8);
            var hashHex = HexEncode(hash);
            
            var sb = new StringBuilder();

            // The fields are joined with no separators in this order: method, path without query,
            // date, access id, secret hash, then the optional content hash.
            sb.Append(request.Method.Method);
            sb.Append(request.RequestUri.AbsolutePath);
            sb.Append(dateHeader);
            sb.Append(b64AccessId);
            sb.Append(hashHex);

            string prefix = null;
            // Non-null content, even an empty string, switches to NIWS2 and appends the content's
            // MD5 hex.
            if (content != null)
            {
                prefix = "NIWS2";
                byte[] contentBytes = MD5Core.GetHash(content);
                string contentHash = HexEncode(contentBytes);
                sb.Append(contentHash);
            }
            else
            {
                prefix = "NIWS";
            }

            string stringToSign = sb.ToString();

            // Encode the string to sign
            var stringBytes = encoding.GetBytes(stringToSign);

            // Hash the encoded string with SHA-256
            var digester = new SHA256Managed();

            // The encoding argument only affects these bytes; the signature is the base64 of their
            // SHA-256.
            var hashArr = digester.ComputeHash(stringBytes);

            string signature = Convert.ToBase64String(hashArr);            

            // Add the header authentication information for the request
            request.Headers.Add("X-NI-AUTHENTICATION", prefix + " " + b64AccessId + ":" + signature);

            // Add the date header
            request.Headers.Add("X-NI-DATE", dateHeader);
        }

        /// <summary>
        /// Returns a hexadecimal encoded string for a byte array.
        /// </summary>
        private static string HexEncode(byte[] byteArr)
        {
            var result = new StringBuilder(byteArr.Length*2);

            foreach (byte b in byteArr)
            {
                // Each byte becomes two lowercase hex digits, so 0x0A becomes "0a".
                result.AppendFormat(CultureInfo.InvariantCulture, "{0:x2}", b);
            }

            return result.ToString();
        }

        /// <summary>
        /// Set or destroy an API key on the device.
        /// </summary>
        public async Task SetKeyAsync(NIAuthenticator authenticator, HttpClient client) {
            // Every failure, including a null channel key, is rethrown as SetKeyFailureException.
            try {
                // Use the current logged in key if the user is signed in
                if (authenticator.LoggedIn) {
                    // The session key is used directly, so no channel is opened or closed.
                    await SetKeyAsync(authenticator.Key, authenticator, client);
                }
                else {
                    // Create an encrypted connection with the server so that it passes an encryption key back to the client.
                    var encryptKey = await authenticator.OpenEncryptKeyAsync(client);
                    if (encryptKey == null) {
                        throw new InvalidOperationException(
                            $"{nameof(NIAuthenticator)}.{nameof(NIAuthenticator.OpenEncryptKeyAsync)}() " +
                            "returned a NULL key");
                    }

                    await SetKeyAsync(encryptKey, authenticator, client);

                    // Close the two way encrypted channel.
                    await authenticator.CloseEncryptKeyAsync(client);
                }
            } catch (Exception e) {
                throw new SetKeyFailureException(e);
            }
        }

        /// <summary>
        /// Gets the API key on the device.
        /// </summary>
        public static async Task<WSAPIKey> GetKeyAsync(NIAuthenticator authenticator, HttpClient client) {
            // Every failure, including a null channel key or a malformed response, is rethrown as
            // GetKeyFailureException.
            try {
                // Use the current logged in key if the user is signed in
                if (authenticator.LoggedIn) {
                    return await GetKeyAsync(authenticator.Key, authenticator, client);
                }

                // Create an encrypted connection with the server so that it passes an encryption key back to the client.
                var encryptKey = await authenticator.OpenEncryptKeyAsync(client);
                if (encryptKey == null) {
                    throw new InvalidOperationException(
                        $"{nameof(NIAuthenticator)}.{nameof(NIAuthenticator.OpenEncryptKeyAsync)}() " +
                        "returned a NULL key");
                }

                var apiKey = await GetKeyAsync(encryptKey, authenticator, client);

                // Close the two way encrypted channel.
                await authenticator.CloseEncryptKeyAsync(client);
                    
                // The key is returned only after the channel is closed.
                return apiKey;
            } catch (Exception e) {
                throw new GetKeyFailureException(e);
            }
        }

        private async Task SetKeyAsync(byte[] encryptionKey, NIAuthenticator authenticator, HttpClient client) {
            // Only the scheme, host and port of the authenticator's host are kept; the path is
            // replaced.
            var uri = new UriBuilder(authenticator.Host.GetLeftPart(UriPartial.Authority))
                { Path = "LVWSSysAdmin/WSAPIKey" }.Uri;

            // The whole encrypted payload travels in the single form field "_d".
            var formContent = new Dictionary<string, string>
            {
                {"_d", BuildApiKeyParameterString(encryptionKey)},
            };

            var httpContent = new FormUrlEncodedContent(formContent);
            var response = await client.PostAsync(uri, httpContent);

            // A non-success status throws here, and the public SetKeyAsync wraps that.
            response.EnsureSuccessStatusCode();
        }

        private string BuildApiKeyParameterString(byte[] encryptionKey) {
            var aes = CipherUtilities.GetCipher("AES/CBC/PKCS7PADDING");

            // Generate the initialization vector that will be XOR'd with the first chunk of encrypted data.
            // https://crypto.stackexchange.com/a/3966
            var bytes = new byte[aes.GetBlockSize()];
            new RNGCryptoServiceProvider().GetBytes(bytes);
            // Hashing the key always yields 32 bytes, so the cipher runs as AES-256 whatever the
            // input key length.
            aes.Init(true, new ParametersWithIV(new KeyParameter(new SHA256Managed().ComputeHash(encryptionKey)), bytes));

            using (var ms = new MemoryStream()) {
                // Write the IV to the buff stream for the other end to extract for decryption.
                ms.Write(bytes, 0, bytes.Length);

                // Disposing the writer flushes the cipher stream, which writes the final padded
                // block. ToArray must therefore run after this inner using ends.
                using (var writer = new StreamWriter(new CipherStream(ms, null, aes))) {
                    // The window is sent in invariant seconds, so 15 minutes becomes "900".
                    writer.Write($"{SerializedAccessId}:{SerializedSecretId}:{ValidTimestampWindow.TotalSeconds.ToString(CultureInfo.InvariantCulture)}"); // NOLINT
                }

                // This gives URL-safe base64: '+' becomes '-' and '/' becomes '_', while '='
                // padding is kept.
                return Convert.ToBase64String(ms.ToArray()).Replace('+', '-').Replace('/', '_');
            }
        }

        private static async Task<WSAPIKey> GetKeyAsync(byte[] encryptionKey, NIAuthenticator authenticator, HttpClient client) {
            var uri = new UriBuilder(authenticator.Host.GetLeftPart(UriPartial.Authority))
                { Path = "LVWSSysAdmin/WSAPIKey" }.Uri;
            // A plain GET; the response body is the IV followed by the ciphertext.
            using (HttpResponseMessage response = await client.GetAsync(uri)) {

                response.EnsureSuccessStatusCode();

                using (var stream = await response.Content.ReadAsStreamAsync()) {
                    var key = new SHA256Managed().ComputeHash(encryptionKey);

                    var aes = CipherUtilities.GetCipher("AES/CBC/PKCS7PADDING");

                    // Read initialization vector into byte array.
                    var blockSizeInBytes = aes.GetBlockSize();
                    var readableIv = new byte[blockSizeInBytes];
                    stream.Read(readableIv, 0, blockSizeInBytes);
                    // The IV read from the start of the stream pairs with the SHA-256 of the same
                    // key used for writing.
                    aes.Init(false, new ParametersWithIV(new KeyParameter(key), readableIv));

                    using (var encStream = new CipherStream(stream, aes, null)) { // NOLINT
                        var reader = new StreamReader(encStream);
                        var responseStr = reader.ReadToEnd();
                        // Base64 text never contains ':', so splitting cannot break an id apart.
                        var ids = responseStr.Split(':');

                        if (ids.Length != 3) {
                            throw new InvalidOperationException("Invalid number of item returned.");
                        }

                        // The length is checked before decoding, so only 44-character ids, that is
                        // 32-byte digests, are accepted.
                        if (ids[0].Length != SHA256Base64HashLength) {
                            throw new InvalidOperationException("Invalid access id length.");
                        }

                        byte[] accessId = null;
                        try {
                            accessId = Convert.FromBase64String(ids[0]);
                        } catch (Exception e) {
                            throw new InvalidOperationException("Unable to decode access id.", e);
                        }

                        if (ids[1].Length != SHA256Base64HashLength) {
                            throw new InvalidOperationException("Invalid secret id length.");
                        }

                        byte[] secretId = null;
                        try {
                            secretId = Convert.FromBase64String(ids[1]);
                        } catch (Exception e) {
                            throw new InvalidOperationException("Unable to decode secret id.", e);
                        }

                        var span = TimeSpan.Zero;
                        try {
                            // Only whole integer seconds parse: "900" becomes 15 minutes, while
                            // "90.5" fails as an invalid time span.
                            span = TimeSpan.FromSeconds((int.Parse(ids[2], CultureInfo.InvariantCulture)));
                        } catch (Exception e) {
                            throw new InvalidOperationException("Invalid time span.", e);
                        }

                        // The raw and serialized ids come from the same response, so signing and
                        // saving agree on this new key.
                        return new WSAPIKey(accessId, secretId, span) {
                            SerializedAccessId = ids[0],
                            SerializedSecretId = ids[1],
                        };
                    }
                }
            }
        }
    }
}
