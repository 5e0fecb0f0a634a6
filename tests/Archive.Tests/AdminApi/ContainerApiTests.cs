/*
 * Drives the document endpoints end to end as the registered source system, uploading multipart
 * bodies with freshly signed content and checking the results through the same API. All tests in
 * the class share one AdminApiHost, and so one database and one storage. Searches and counts
 * therefore check that a container is present, or that a count is at least one, rather than
 * expecting exact results.
 */
using System.IO.Compression;
using System.Net;
using System.Net.Http.Json;
using System.Text;
using Archive.Cryptography.CryptoServives;
using Org.BouncyCastle.Asn1;
using Org.BouncyCastle.Asn1.Ess;
using Org.BouncyCastle.Asn1.CryptoPro;
using Org.BouncyCastle.Asn1.Pkcs;
using Org.BouncyCastle.Asn1.Rosstandart;
using Org.BouncyCastle.Asn1.X509;
using Org.BouncyCastle.Cms;
using Org.BouncyCastle.Crypto;
using Org.BouncyCastle.Crypto.Generators;
using Org.BouncyCastle.Crypto.Operators;
using Org.BouncyCastle.Crypto.Parameters;
using Org.BouncyCastle.Math;
using Org.BouncyCastle.Security;
using Org.BouncyCastle.X509;
using static Archive.Enums.DocumentEnums;
using AttributeTable = Org.BouncyCastle.Asn1.Cms.AttributeTable;
using CmsAttribute = Org.BouncyCastle.Asn1.Cms.Attribute;

namespace Archive.Tests.AdminApi;

// Containers, signatures and search by hash through the admin API; signatures are CAdES-BES made here,
// checked by the CryptoPro stand-in (stubs/cryptopro, LD_LIBRARY_PATH).
public class ContainerApiTests(AdminApiHost api) : IClassFixture<AdminApiHost>
{
    // A detached GOST R 34.10-2012 CAdES-BES signature (GOST R 34.11-2012 digest, signing-certificate-v2 attribute).
    internal static byte[] Sign(byte[] document)
    {
        // Each call makes a new certificate and key valid for a year, so no two signatures share a
        // signer.
        var (certificate, key) = TestCertificates.Make(DateTime.UtcNow.AddYears(1));
        // An EssCertIDv2 built from the hash alone is marked as SHA-256 by BouncyCastle, so the
        // certificate digest here has to be SHA-256 to match.
        var signingCertificate = new CmsAttribute(PkcsObjectIdentifiers.IdAASigningCertificateV2,
            new DerSet(new SigningCertificateV2(new EssCertIDv2(DigestUtilities.CalculateDigest("SHA-256", certificate.GetEncoded())))));
        var cms = new CmsSignedDataGenerator();
        // BouncyCastle's default signed-attribute generator adds content type, signing time and
        // message digest to this table. The signature algorithm follows from the key.
        cms.AddSigner(key, certificate, RosstandartObjectIdentifiers.id_tc26_gost_3411_12_256.Id,
            new AttributeTable(new Asn1EncodableVector(signingCertificate)), null);
        cms.AddCertificate(certificate);
        // Passing false leaves the document out of the CMS structure, which makes the signature
        // detached. The embedded certificate lets a verifier find the signer without any other
        // input.
        return cms.Generate(new CmsProcessableByteArray(document), false).GetEncoded();
    }

    /// <summary>
    /// Sent without Data because the body is a zip rather than the JSON envelope. The entry names
    /// are what DeleteOneSignature parses signature ids from.
    /// </summary>
    private async Task<string[]> SignatureFiles(Guid id)
    {
        using var response = await api.Send(api.System, HttpMethod.Get, $"api/document/{id}/sign");
        Assert.Equal("application/zip", response.Content.Headers.ContentType?.MediaType);
        using var zip = new ZipArchive(await response.Content.ReadAsStreamAsync());
        return zip.Entries.Select(x => x.Name).ToArray();
    }

    /// <summary>
    /// StorageId is left out, so every caller adds it. ArchiveDate is five years ahead in
    /// round-trip format, and each signature becomes its own Signs part under the same file name.
    /// </summary>
    internal static MultipartFormDataContent Form(string name, byte[] document, params byte[][] signatures)
    {
        var form = new MultipartFormDataContent
        {
            { new StringContent(name), "ContainerName" }, { new StringContent("1"), "SaveType" },
            { new StringContent(DateTime.Now.AddYears(5).ToString("O")), "ArchiveDate" },
            { new StringContent("{\"contract\":\"17\"}"), "Metadata" },
            { new ByteArrayContent(document), "Content", "contract.txt" }
        };
        foreach (var signature in signatures)
            form.Add(new ByteArrayContent(signature), "Signs", "contract.sig");
        return form;
    }

    /// <summary>
    /// Each signature is a separate Sign call over the same bytes, so a count of 2 gives two
    /// signers. A count of 0 posts a container with no Signs part.
    /// </summary>
    private async Task<Guid> Create(string name, byte[] document, int signatures = 1)
    {
        var form = Form(name, document, Enumerable.Range(0, signatures).Select(_ => Sign(document)).ToArray());
        form.Add(new StringContent(api.StorageId.ToString()), "StorageId");
        return (Guid)await api.Data(api.Send(api.System, HttpMethod.Post, "api/document/content", form), HttpStatusCode.Created);
    }

    [Fact]
    public async Task Containers_CreateFindReadEditRetryDelete()
    {
        var id = await Create("contract-" + Guid.NewGuid(), Encoding.UTF8.GetBytes("Договор № 17"));
        // One page of 100 finds the new container only while the tests sharing this storage create
        // fewer containers than that.
        var found = await api.Data(api.Send(api.System, HttpMethod.Post, "api/document/search",
            new { filters = new { storageIds = new[] { api.StorageId } }, page = 1, pageSize = 100 }));
        Assert.Contains(found["documents"].AsArray(), x => (Guid)x["id"] == id);
        Assert.True((long)await api.Data(api.Send(api.System, HttpMethod.Post, "api/document/search/count", new { filters = new { storageIds = new[] { api.StorageId } } })) >= 1);
        Assert.NotNull(await api.Data(api.Send(api.System, HttpMethod.Get, "api/document/pending/count")));
        Assert.Equal(id, (Guid)(await api.Data(api.Send(api.System, HttpMethod.Get, $"api/document/{id}")))["id"]);
        Assert.NotNull(await api.Data(api.Send(api.System, HttpMethod.Get, $"api/document/{id}/status")));

        // Adds the key, overwrites its value, and finds the container by the new value before
        // removing the key. Matching is done on the JSON text, because the shape of the search
        // result is not examined.
        await api.Data(api.Send(api.System, HttpMethod.Post, "api/document/metadata", new { containerId = id, key = "dept", value = "sales" }), HttpStatusCode.NoContent);
        await api.Data(api.Send(api.System, HttpMethod.Put, "api/document/metadata", new { containerId = id, key = "dept", value = "legal" }), HttpStatusCode.NoContent);
        var byMetadata = await api.Data(api.Send(api.System, HttpMethod.Post, "api/document/search/metadata", new { key = "dept", value = "legal" }));
        Assert.Contains(id.ToString(), byMetadata.ToJsonString());
        await api.Data(api.Send(api.System, HttpMethod.Delete, "api/document/metadata", new { containerId = id, key = "dept" }), HttpStatusCode.NoContent);
        // A multipart body holding only Name is enough to rename the container.
        await api.Data(api.Send(api.System, HttpMethod.Put, $"api/document/content/{id}", new MultipartFormDataContent { { new StringContent("renamed"), "Name" } }), HttpStatusCode.NoContent);
        Assert.Equal("renamed", (string)(await api.Data(api.Send(api.System, HttpMethod.Get, $"api/document/{id}")))["name"]);

        await api.Data(api.Send(api.System, HttpMethod.Put, $"api/document/{id}/forceupdate"), HttpStatusCode.NoContent);
        await api.Data(api.Send(api.System, HttpMethod.Post, $"api/document/{id}/retry"), HttpStatusCode.NoContent);
        await api.Data(api.Send(api.System, HttpMethod.Post, "api/document/retryall"), HttpStatusCode.NoContent);
        Assert.True((await api.Data(api.Send(api.System, HttpMethod.Get, $"api/document/{id}/history")))["records"].AsArray().Count >= 4);
        // Create signs once by default, so the zip is expected to hold a single signature file.
        Assert.Single(await SignatureFiles(id));

        await api.Data(api.Send(api.System, HttpMethod.Delete, $"api/document/{id}"), HttpStatusCode.NoContent);
        // Deletion only marks the container. The status comes back as a number and is compared
        // with the enum's integer value.
        Assert.Equal((int)ContainerStatus.ToBeDeleted, (int)await api.Data(api.Send(api.System, HttpMethod.Get, $"api/document/{id}/status")));
    }

    [Fact]
    public async Task ContainerFromHash()
    {
        var document = Encoding.UTF8.GetBytes("hash only");
        // Only the document's GOST hash is sent, as uppercase hex, with no Content, ArchiveDate or
        // Metadata part. The signature is still made over the full document.
        var form = new MultipartFormDataContent
        {
            { new StringContent(api.StorageId.ToString()), "StorageId" }, { new StringContent("1"), "SaveType" },
            { new StringContent("by-hash"), "ContainerName" },
            { new StringContent(Convert.ToHexString(GostHash.Compute(document))), "DocumentHash" },
            { new ByteArrayContent(Sign(document)), "Signs", "doc.sig" }
        };
        var id = (Guid)await api.Data(api.Send(api.System, HttpMethod.Post, "api/document/hash", form), HttpStatusCode.Created);
        Assert.Equal("by-hash", (string)(await api.Data(api.Send(api.System, HttpMethod.Get, $"api/document/{id}")))["name"]);
    }

    [Fact]
    public async Task EmptyContainerName_IsRefused()
    {
        var document = Encoding.UTF8.GetBytes("nameless");
        var form = Form("", document, Sign(document));
        form.Add(new StringContent(api.StorageId.ToString()), "StorageId");
        await api.Data(api.Send(api.System, HttpMethod.Post, "api/document/content", form), HttpStatusCode.BadRequest);
    }

    [Fact]
    public async Task MalformedMetadata_IsRefused()
    {
        var document = Encoding.UTF8.GetBytes("bad metadata");
        // Every part is valid except Metadata, which is cut-off JSON, so the 400 can only come
        // from the metadata.
        var form = new MultipartFormDataContent
        {
            { new StringContent(api.StorageId.ToString()), "StorageId" }, { new StringContent("1"), "SaveType" },
            { new StringContent(DateTime.Now.AddYears(5).ToString("O")), "ArchiveDate" },
            { new StringContent("bad metadata"), "ContainerName" }, { new StringContent("{\"contract\":"), "Metadata" },
            { new ByteArrayContent(document), "Content", "contract.txt" }, { new ByteArrayContent(Sign(document)), "Signs", "contract.sig" }
        };
        await api.Data(api.Send(api.System, HttpMethod.Post, "api/document/content", form), HttpStatusCode.BadRequest);
    }

    [Fact]
    public async Task DeleteOneSignature()
    {
        var id = await Create("two signatures", Encoding.UTF8.GetBytes("twice signed"), signatures: 2);
        // Entry names have the form signature-<id>.sig, so stripping the prefix and the extension
        // leaves the id the delete route takes.
        var signatureId = (await SignatureFiles(id))[0].Replace("signature-", "").Replace(".sig", "");
        await api.Data(api.Send(api.System, HttpMethod.Delete, $"api/signatures/{signatureId}"), HttpStatusCode.NoContent);
        // Assert.Single returns the one remaining name, which must belong to the other signature.
        Assert.DoesNotContain("signature-" + signatureId + ".sig", Assert.Single(await SignatureFiles(id)));
    }

    [Fact]
    public async Task SearchByHashAndByFile()
    {
        // The Guid keeps this document's hash apart from those of the other tests' documents.
        var document = Encoding.UTF8.GetBytes("find me " + Guid.NewGuid());
        var id = await Create("findable", document);
        // The hash is sent here as lowercase hex, while ContainerFromHash uploads it as uppercase.
        var byHash = await api.Data(api.Send(api.System, HttpMethod.Get, "api/search/byhash?hash=" + Convert.ToHexString(GostHash.Compute(document)).ToLower()));
        Assert.Contains(id.ToString(), byHash.ToJsonString());
        var byFile = await api.Data(api.Send(api.System, HttpMethod.Post, "api/search/byhash",
            new MultipartFormDataContent { { new ByteArrayContent(document), "Content", "doc.txt" } }));
        Assert.Contains(id.ToString(), byFile.ToJsonString());
    }
}
