using System.Security.Cryptography;
using System.Text;
using Archive.Configuration.Options;
using Archive.Cryptography.AsnHelper;
using Archive.Cryptography.CryptoServives;
using Archive.Cryptography.Helpers;
using Archive.Cryptography.Models;
using Archive.Cryptography.SignatureEnhance;
using Archive.Cryptography.SignatureEnhance.Loggers;
using Microsoft.Extensions.Logging.Abstractions;
using Microsoft.Extensions.Options;
using Org.BouncyCastle.Asn1;
using AttributeTable = Org.BouncyCastle.Asn1.Cms.AttributeTable;
using Org.BouncyCastle.Asn1.CryptoPro;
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

namespace Archive.Tests.Crypto;

// The certificate and native parts run against stubs/cryptopro/bin (LD_LIBRARY_PATH).
public class CryptoTests
{
    private static readonly byte[] Document = Encoding.UTF8.GetBytes("Договор поставки № 17");
    private static readonly DateTime NotAfter = new(2030, 1, 1, 0, 0, 0, DateTimeKind.Utc);

    private static byte[] Sign(bool gost, bool attached)
    {
        var (certificate, key) = TestCertificates.Make(gost, NotAfter);
        var generator = new CmsSignedDataGenerator();
        generator.AddSigner(key, certificate, gost ? RosstandartObjectIdentifiers.id_tc26_gost_3411_12_256.Id : CmsSignedGenerator.DigestSha256);
        generator.AddCertificate(certificate);
        return generator.Generate(new CmsProcessableByteArray(Document), attached).GetEncoded();
    }

    [Theory]
    [InlineData(false)]
    [InlineData(true)]
    public void SignatureMathsHoldForTheDocumentOnly(bool gost)
    {
        var (document, signature) = Sign(gost, attached: true).Detach();
        var parser = new SignatureParser();

        Assert.True(parser.CheckSignatureMaths(signature, document).AllValid);
        document[3] ^= 1;
        Assert.False(parser.CheckSignatureMaths(signature, document).AllValid);
    }

    [Fact]
    public void GostHashMatchesTheStandardExample()
    {
        var message = Encoding.ASCII.GetBytes("012345678901234567890123456789012345678901234567890123456789012");

        Assert.Equal("9d151eefd8590b89daa6ba6cb74af9275dd051026bb149a452fd84e5e57b5500",
            Convert.ToHexString(GostHash.Compute(message)).ToLower());
    }

    [Fact]
    public void SignedDocumentHashIsTheMessageDigest()
    {
        var result = CryptoHelper.GetSignedDocumentHash(Sign(gost: false, attached: false));

        Assert.True(result.IsOk);
        Assert.Equal(SHA256.HashData(Document), result.Value.Single().Value.Raw);
    }

    [Fact]
    public void CertificateExtractorReadsExpiryAndIssuer()
    {
        var certificate = TestCertificates.Make(gost: true, NotAfter).Certificate.GetEncoded();

        Assert.Equal(new DateTimeOffset(NotAfter), CertificateExtractor.ExtractExpirationDate(certificate));
        Assert.Equal("Test CA", CertificateExtractor.ExtractIssuerDn(certificate).GetCn());
    }

    [Fact]
    public void EnhancementReadsTheArchiveTimestampExpiry()
    {
        var (tsa, tsaKey) = TestCertificates.Make(gost: false, NotAfter);
        var timestampGenerator = new CmsSignedDataGenerator();
        timestampGenerator.AddSigner(tsaKey, tsa, CmsSignedGenerator.DigestSha256);
        timestampGenerator.AddCertificate(tsa);
        var timestamp = timestampGenerator.Generate(new CmsProcessableByteArray(Document), true).GetEncoded();
        var signedData = new CmsSignedData(Sign(gost: true, attached: true));
        var archiveTimestamp = new AttributeTable(new Asn1EncodableVector(new Org.BouncyCastle.Asn1.Cms.Attribute(
            new DerObjectIdentifier(NativeConstants.sz_id_aa_ets_archiveTimestamp), new DerSet(Asn1Object.FromByteArray(timestamp)))));
        var signer = SignerInformation.ReplaceUnsignedAttributes(signedData.GetSignerInfos().GetSigners().Single(), archiveTimestamp);
        var signature = CmsSignedData.ReplaceSigners(signedData, new SignerInformationStore(signer)).GetEncoded();
        // The default options ask for CAdES-A: the stand-in adds a newer archive timestamp, whose TSA expiry is read.
        var enhancer = new SignatureEnhancer(new SignatureEnhancerLogger(NullLogger<SignatureEnhancer>.Instance),
            Options.Create(new SignatureEnhancementOptions { TSPAddress = "http://127.0.0.1:8777/tsp" }));

        var (enhanced, expires) = enhancer.VerifyAndEnhanceSignature(signature, EnhancementParameters.Empty);

        Assert.Equal(1, enhancer.GetNumberOfSigners(enhanced));
        Assert.Equal(TestCertificates.LocalTsaNotAfter, expires);
    }
}
