using System.Text;
using Archive.Cryptography.AsnHelper;
using Archive.Cryptography.Helpers;
using Org.BouncyCastle.Asn1.Rosstandart;
using Org.BouncyCastle.Cms;

namespace Archive.Tests.Crypto;

// The certificate and native parts run against stubs/cryptopro/bin (LD_LIBRARY_PATH).
public class CryptoTests
{
    private static readonly byte[] Document = Encoding.UTF8.GetBytes("Договор поставки № 17");
    private static readonly DateTime NotAfter = new(2030, 1, 1, 0, 0, 0, DateTimeKind.Utc);

    private static byte[] Sign()
    {
        var (certificate, key) = TestCertificates.Make(NotAfter);
        var generator = new CmsSignedDataGenerator();
        generator.AddSigner(key, certificate, RosstandartObjectIdentifiers.id_tc26_gost_3411_12_256.Id);
        generator.AddCertificate(certificate);
        return generator.Generate(new CmsProcessableByteArray(Document), true).GetEncoded();
    }

    [Fact]
    public void SignatureMathsHoldForTheDocumentOnly()
    {
        var (document, signature) = Sign().Detach();
        var parser = new SignatureParser();

        Assert.True(parser.CheckSignatureMaths(signature, document).AllValid);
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
}
