/*
 * Builds CMS signed data with BouncyCastle, with one or two signers using the GOST R 34.11-2012
 * 256-bit digest, and passes the encoded bytes to the archive's signature code. Sign makes a
 * single-signer signature with the content encapsulated, and the first test splits it back into
 * document and signature before checking the maths. The certificate test reads expiry and issuer
 * straight from an encoded certificate. The last test builds a timestamp token by hand, attaches
 * it to each of two signers, and reads its TSA certificate's expiry by signer index.
 */
using System.Text;
using Archive.Configuration.Options;
using Archive.Cryptography.AsnHelper;
using Archive.Cryptography.Helpers;
using Archive.Cryptography.SignatureEnhance;
using Archive.Cryptography.SignatureEnhance.Loggers;
using Microsoft.Extensions.Logging.Abstractions;
using Microsoft.Extensions.Options;
using Org.BouncyCastle.Asn1;
using Org.BouncyCastle.Asn1.Cms;
using Org.BouncyCastle.Asn1.Rosstandart;
using Org.BouncyCastle.Cms;

namespace Archive.Tests.Crypto;

// The certificate and native parts run against stubs/cryptopro/bin (LD_LIBRARY_PATH).
public class CryptoTests
{
    private static readonly byte[] Document = Encoding.UTF8.GetBytes("Договор поставки № 17");
    /// <summary>
    /// Kind is Utc, so new DateTimeOffset(NotAfter) in the extractor test gets a zero offset and
    /// matches an expiry read as UTC midnight.
    /// </summary>
    private static readonly DateTime NotAfter = new(2030, 1, 1, 0, 0, 0, DateTimeKind.Utc);

    private static byte[] Sign()
    {
        var (certificate, key) = TestCertificates.Make(NotAfter);
        var generator = new CmsSignedDataGenerator();
        generator.AddSigner(key, certificate, RosstandartObjectIdentifiers.id_tc26_gost_3411_12_256.Id);
        generator.AddCertificate(certificate);
        // The true argument encapsulates the document inside the signed data, so Detach can hand
        // the content back out.
        return generator.Generate(new CmsProcessableByteArray(Document), true).GetEncoded();
    }

    [Fact]
    public void SignatureMathsHoldForTheDocumentOnly()
    {
        var (document, signature) = Sign().Detach();
        var parser = new SignatureParser();

        Assert.True(parser.CheckSignatureMaths(signature, document).AllValid);
        // Flipping the low bit of the fourth byte changes the digest, so the same signature must
        // now fail.
        document[3] ^= 1;
        Assert.False(parser.CheckSignatureMaths(signature, document).AllValid);
    }

    [Fact]
    public void CertificateExtractorReadsExpiryAndIssuer()
    {
        var certificate = TestCertificates.Make(NotAfter).Certificate.GetEncoded();

        Assert.Equal(new DateTimeOffset(NotAfter), CertificateExtractor.ExtractExpirationDate(certificate));
        Assert.Equal("Test CA", CertificateExtractor.ExtractIssuerDn(certificate).GetCn());
    }

    /// <summary>
    /// Wraps one value in a DER set as the values of a single attribute, giving a one-entry table
    /// for a signer's unsigned attributes.
    /// </summary>
    private static AttributeTable Unsigned(string oid, Asn1Encodable value) =>
        new(new Asn1EncodableVector(new Org.BouncyCastle.Asn1.Cms.Attribute(new DerObjectIdentifier(oid), new DerSet(value))));

    // Each signer's archive timestamp carries no certificates of its own; its signer's certificate-values attribute holds the TSA certificate.
    [Fact]
    public void ArchiveTimestampExpiryIsReadForTheSecondSigner()
    {
        var tsaNotAfter = new DateTime(2031, 6, 1, 0, 0, 0, DateTimeKind.Utc);
        var (tsa, tsaKey) = TestCertificates.Make(tsaNotAfter);
        var stamp = new CmsSignedDataGenerator();
        // The signed attribute table is left empty, and only the unsigned table carries the TSA
        // certificate, as a one-element sequence.
        stamp.AddSigner(tsaKey, tsa, RosstandartObjectIdentifiers.id_tc26_gost_3411_12_256.Id, new AttributeTable(new Asn1EncodableVector()),
            Unsigned("1.2.840.113549.1.9.16.2.23", new DerSequence(tsa.CertificateStructure)));
        // The token's content is a single byte, and only its ContentInfo is used, as the value of
        // each outer signer's attribute.
        var token = stamp.Generate(new CmsProcessableByteArray([1]), true).ContentInfo;
        var generator = new CmsSignedDataGenerator();
        // Both signers get a fresh certificate and key but the same token, so index 1 in the call
        // below selects the second signer.
        for (var i = 0; i < 2; i++)
        {
            var (certificate, key) = TestCertificates.Make(NotAfter);
            generator.AddSigner(key, certificate, RosstandartObjectIdentifiers.id_tc26_gost_3411_12_256.Id, new AttributeTable(new Asn1EncodableVector()),
                Unsigned("1.2.840.113549.1.9.16.2.48", token));
        }
        var signature = generator.Generate(new CmsProcessableByteArray(Document), true).GetEncoded();
        var enhancer = new SignatureEnhancer(new SignatureEnhancerLogger(NullLogger<SignatureEnhancer>.Instance),
            Options.Create(new SignatureEnhancementOptions { TSPAddress = "http://127.0.0.1:9/tsp", CadesType = "a" }));

        // ToUniversalTime removes whatever offset the returned value carries, so it compares with
        // tsaNotAfter, which is UTC.
        Assert.Equal(tsaNotAfter, enhancer.GetArchiveTimestampExpirationDate(signature, 1)!.Value.ToUniversalTime());
    }
}
