using System.Globalization;
using System.Security.Cryptography;
using System.Text;
using Bunit;
using Microsoft.Extensions.DependencyInjection;
using NationalInstruments.WebConfiguration.Model.WebServiceManagement;
using NationalInstruments.WebConfiguration.ViewModel.WebServerConfiguration;
using Xunit;

namespace NationalInstruments.WebConfiguration.Tests;

/// <summary>
/// The web-services API key: the API key page against the stand-in, logged in as admin, and the signature that the
/// app puts on application web server requests.
/// </summary>
[Collection(DeviceCollection.Name)]
public class ApiKeyTests : BunitContext
{
    [Fact]
    public async Task GeneratedKeyAndWindowAreSavedAndReloaded()
    {
        await TestApp.StartAsync(this, "admin");
        var page = Services.GetRequiredService<ApiKeysPageViewModel>();
        await page.InitializeAsync();
        var loadedAccessId = page.AccessId;
        // 44 characters is the Base64 length of 32 bytes: ceil(32 / 3) = 11 groups of four
        // characters, with one '=' of padding.
        Assert.Equal(44, loadedAccessId.Length);
        Assert.Equal(44, page.SecretId.Length);

        await page.GenerateKeysAsync();
        var (accessId, secretId) = (page.AccessId, page.SecretId);
        Assert.NotEqual(loadedAccessId, accessId);
        // New keys must differ from the loaded ones and from each other, which shows that the
        // access and secret ids are generated separately.
        Assert.NotEqual(accessId, secretId);
        await page.SetValidWindowInMinutesAsync("30");
        Assert.True(await page.SaveAsync());

        // Revert reads the settings back, so matching values and a clean IsDirty show that the
        // saved keys and the 30-minute window came back unchanged.
        await page.RevertAsync();
        Assert.Equal(accessId, page.AccessId);
        Assert.Equal(secretId, page.SecretId);
        Assert.Equal("30", page.ValidWindowInMinutes);
        Assert.False(page.IsDirty);
    }

    [Fact]
    public void SignatureHashesMethodPathUtcDateAccessIdAndTheSecretsMD5()
    {
        // The access bytes are 1..32 and the secret bytes are 101..132, so the two keys differ and
        // the expected values can be rebuilt below.
        var accessBytes = Enumerable.Range(1, 32).Select(i => (byte)i).ToArray();
        var secretBytes = Enumerable.Range(101, 32).Select(i => (byte)i).ToArray();
        var key = new WSAPIKey(accessBytes, secretBytes, TimeSpan.FromMinutes(15));
        using var request = new HttpRequestMessage(HttpMethod.Get, "http://127.0.0.1:8001/LVWSSysAdmin/GetServiceStatus/13/My%20Service?x=1");

        key.SignRequest(request);

        var date = request.Headers.GetValues("X-NI-DATE").Single();
        // The pattern ends in a literal Z and uses AdjustToUniversal, so the parsed time stays UTC
        // and can be compared with UtcNow, one minute either side.
        var signedAt = DateTime.ParseExact(date, "yyyy-MM-dd HH:mm:ssZ", CultureInfo.InvariantCulture, DateTimeStyles.AdjustToUniversal);
        Assert.InRange(signedAt, DateTime.UtcNow.AddMinutes(-1), DateTime.UtcNow.AddMinutes(1));
        var access = Convert.ToBase64String(accessBytes);
        var secretHash = Convert.ToHexStringLower(MD5.HashData(Encoding.UTF8.GetBytes(Convert.ToBase64String(secretBytes))));
        // The signed text joins the method, the path (still percent-encoded, without host or the
        // ?x=1 query), the exact X-NI-DATE text, the Base64 access id and the lowercase hex MD5 of
        // the Base64 secret, with no separators.
        var signature = Convert.ToBase64String(SHA256.HashData(Encoding.UTF8.GetBytes(
            "GET" + "/LVWSSysAdmin/GetServiceStatus/13/My%20Service" + date + access + secretHash)));
        Assert.Equal($"NIWS {access}:{signature}", request.Headers.GetValues("X-NI-AUTHENTICATION").Single());
    }
}
