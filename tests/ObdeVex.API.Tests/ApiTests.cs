using System.Net;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Text.Json.Nodes;

namespace ObdeVex.API.Tests;

/// <summary>
/// One server serves every test in the class, so data is kept apart by lastName instead.
/// </summary>
public class ApiTests : IClassFixture<ApiFixture>
{
    private readonly ApiFixture fixture;
    private readonly HttpClient client;
    /// <summary>
    /// Each test instance gets its own last name, and every search filters on it to ignore rows
    /// left in the shared database.
    /// </summary>
    private readonly string lastName = "Test" + Guid.NewGuid().ToString("N");

    public ApiTests(ApiFixture fixture)
    {
        this.fixture = fixture;
        client = fixture.CreateClient(fixture.ClientCertificate);
    }

    [Fact]
    public async Task InsertedPatients_AreFoundByPredicateAndPaged()
    {
        await Send(HttpMethod.Post, "AmpliDbPatient", $$"""{"entities":[{"firstName":"Ann","lastName":"{{lastName}}"},{"firstName":"Bob","lastName":"{{lastName}}"},{"firstName":"Cy","lastName":"{{lastName}}"}]}""");

        var found = await Search("AmpliDbPatient", $$"""{"predicate":"LastName == \"{{lastName}}\" && FirstName != \"Bob\""}""");
        // Three rows with pageIndex 1 and pageSize 2 leave one row on that page; expecting Cy
        // means a zero-based index and insertion order.
        var page = await Search("AmpliDbPatient", $$"""{"predicate":"LastName == \"{{lastName}}\"","pageIndex":1,"pageSize":2}""");

        Assert.Equal(["Ann", "Cy"], found.Select(patient => (string)patient!["firstName"]!).Order());
        Assert.Equal("Cy", (string)page.Single()!["firstName"]!);
    }

    [Fact]
    public async Task Update_StoresTheChangedPatient()
    {
        var guid = await InsertPatient();

        // PUT answers 204 with an empty body, so Send returns null here.
        await Send(HttpMethod.Put, "AmpliDbPatient", $$"""{"entities":[{"guid":"{{guid}}","firstName":"Renamed","lastName":"{{lastName}}"}]}""", HttpStatusCode.NoContent);

        Assert.Equal("Renamed", (string)(await SearchPatient(false)).Single()!["firstName"]!);
    }

    [Fact]
    public async Task SoftDelete_HidesThePatientUnlessDeletedRowsAreAsked_PermanentDeleteRemovesIt()
    {
        var guid = await InsertPatient();

        // Without shouldDeletePermanently the row is kept with isDeleted set, and hidden unless
        // deleted rows are asked for.
        await Send(HttpMethod.Delete, "AmpliDbPatient", $$"""{"entityGuids":["{{guid}}"]}""", HttpStatusCode.NoContent);
        Assert.Empty(await SearchPatient(false));
        Assert.True((bool)(await SearchPatient(true)).Single()!["isDeleted"]!);

        // A permanent delete also removes a row that is already soft-deleted.
        await Send(HttpMethod.Delete, "AmpliDbPatient", $$"""{"entityGuids":["{{guid}}"],"shouldDeletePermanently":true}""", HttpStatusCode.NoContent);
        Assert.Empty(await SearchPatient(true));
    }

    [Fact]
    public async Task Session_WithExaminerAndTests_IsReadBackWithItsTests()
    {
        var patientGuid = await InsertPatient();
        var examinerGuid = Guid.NewGuid();
        var sessionGuid = Guid.NewGuid();
        await Send(HttpMethod.Post, "AmpliDbExaminer", $$"""{"entities":[{"guid":"{{examinerGuid}}","initials":"EX"}]}""");
        await Send(HttpMethod.Post, "AmpliDbSession", $$"""{"entities":[{"guid":"{{sessionGuid}}","patientGuid":"{{patientGuid}}","examinerGuid":"{{examinerGuid}}"}]}""");

        await Send(HttpMethod.Post, "AmpliDbTest", $$"""{"session":{"guid":"{{sessionGuid}}"},"entities":[{"sessionGuid":"{{sessionGuid}}"},{"sessionGuid":"{{sessionGuid}}"}]}""");

        var session = (await Search("AmpliDbSession", $$"""{"predicate":"Guid == \"{{sessionGuid}}\""}""")).Single()!;
        Assert.Equal(examinerGuid.ToString(), (string)session["examiner"]!["guid"]!);
        Assert.Equal(2, session["tests"]!.AsArray().Count);
    }

    [Fact]
    public async Task DocsPage_IsServedForVersion1()
    {
        var document = JsonNode.Parse(await client.GetStringAsync("swagger/v1/swagger.json"))!;

        // The path key is lower-case in the generated document.
        Assert.NotNull(document["paths"]!["/api/v1/amplidbpatient/search"]);
        Assert.Equal(HttpStatusCode.OK, (await client.GetAsync("swagger/index.html")).StatusCode);
    }

    [Fact]
    public async Task BadRequests_AreRefused()
    {
        using var withoutKey = fixture.CreateClient(fixture.ClientCertificate, withApiKey: false);

        // A missing API key gives 401 even over a valid client certificate.
        Assert.Equal(HttpStatusCode.Unauthorized, (await withoutKey.PostAsync("api/v1/AmpliDbPatient/search", Json("{}"))).StatusCode);
        // An empty entity list is refused with 400.
        Assert.Equal(HttpStatusCode.BadRequest, (await client.PostAsync("api/v1/AmpliDbPatient", Json("""{"entities":[]}"""))).StatusCode);
        // An unknown field in the predicate must give 400, not a server error.
        Assert.Equal(HttpStatusCode.BadRequest, (await client.PostAsync("api/v1/AmpliDbPatient/search", Json("""{"predicate":"NoSuchField == 1"}"""))).StatusCode);
    }

    [Fact]
    public async Task Requests_ToAnotherHost_AreRefused()
    {
        var request = new HttpRequestMessage(HttpMethod.Post, "api/v1/AmpliDbPatient/search") { Content = Json("{}") };
        // A Host other than the fixture's must be answered with 401.
        request.Headers.Host = "other.example";

        Assert.Equal(HttpStatusCode.Unauthorized, (await client.SendAsync(request)).StatusCode);
    }

    [Fact]
    public async Task Connections_WithoutTheProjectsClientCertificate_AreRefused()
    {
        // This CA has the same subject as the project's but a different key, so only the signature
        // chain can tell them apart.
        using var otherCa = CertificateRequestFor("CN=ObdeVex Root CA", null).CreateSelfSigned(DateTimeOffset.Now.AddDays(-1), DateTimeOffset.Now.AddYears(1));
        using var key = RSA.Create(2048);
        using var otherClient = CertificateRequestFor("CN=ObdeVex Client", key)
            .Create(otherCa, DateTimeOffset.Now.AddDays(-1), otherCa.NotAfter, [1, 2, 3, 4])
            .CopyWithPrivateKey(key);

        using var withoutCertificate = fixture.CreateClient(null);
        using var withOtherCertificate = fixture.CreateClient(otherClient);

        // Refusal happens during the TLS handshake, so no status code arrives, only an exception.
        await Assert.ThrowsAnyAsync<HttpRequestException>(() => withoutCertificate.PostAsync("api/v1/AmpliDbPatient/search", Json("{}")));
        await Assert.ThrowsAnyAsync<HttpRequestException>(() => withOtherCertificate.PostAsync("api/v1/AmpliDbPatient/search", Json("{}")));
    }

    [Fact]
    public async Task ForwardedCertificateHeader_DoesNotReplaceTheConnectionsCertificate()
    {
        using var selfSigned = CertificateRequestFor("CN=ObdeVex Client", RSA.Create(2048)).CreateSelfSigned(DateTimeOffset.Now.AddDays(-1), DateTimeOffset.Now.AddYears(1));
        var request = new HttpRequestMessage(HttpMethod.Post, "api/v1/AmpliDbPatient/search") { Content = Json("{}") };
        // This header must be ignored; the connection's own certificate still authorises the
        // request.
        request.Headers.Add("X-Client-Cert", Convert.ToBase64String(selfSigned.RawData));

        Assert.Equal(HttpStatusCode.OK, (await client.SendAsync(request)).StatusCode);
    }

    private static CertificateRequest CertificateRequestFor(string subject, RSA? key)
    {
        var request = new CertificateRequest(subject, key ?? RSA.Create(2048), HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
        // A null key marks a CA (basic constraints CA true); otherwise an end-entity certificate.
        request.CertificateExtensions.Add(new X509BasicConstraintsExtension(key == null, false, 0, true));
        if (key != null)
        {
            // This OID is the client authentication extended key usage.
            request.CertificateExtensions.Add(new X509EnhancedKeyUsageExtension([new Oid("1.3.6.1.5.5.7.3.2")], false));
        }

        return request;
    }

    private async Task<Guid> InsertPatient()
    {
        var inserted = await Send(HttpMethod.Post, "AmpliDbPatient", $$"""{"entities":[{"firstName":"Ann","lastName":"{{lastName}}"}]}""");
        // Insert answers with the stored rows, including their assigned guid.
        return Guid.Parse((string)inserted!.AsArray().Single()!["guid"]!);
    }

    private Task<JsonArray> SearchPatient(bool includeDeleted)
    {
        return Search("AmpliDbPatient", $$"""{"predicate":"LastName == \"{{lastName}}\"","includeDeletedEntities":{{(includeDeleted ? "true" : "false")}}}""");
    }

    private async Task<JsonArray> Search(string model, string criteria)
    {
        return (await Send(HttpMethod.Post, model + "/search", criteria))!.AsArray();
    }

    /// <summary>
    /// The failure message carries the status and body; an empty body yields null.
    /// </summary>
    private async Task<JsonNode?> Send(HttpMethod method, string path, string body, HttpStatusCode expected = HttpStatusCode.OK)
    {
        var response = await client.SendAsync(new HttpRequestMessage(method, "api/v1/" + path) { Content = Json(body) });
        var content = await response.Content.ReadAsStringAsync();
        Assert.True(response.StatusCode == expected, $"{method} {path}: {(int)response.StatusCode} {content}");
        // JsonNode.Parse throws on an empty string, hence the check.
        return content.Length == 0 ? null : JsonNode.Parse(content);
    }

    private static StringContent Json(string json)
    {
        return new StringContent(json, Encoding.UTF8, "application/json");
    }
}
