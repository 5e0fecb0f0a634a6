/*
 * Creates GOST R 34.10-2012 signer certificates for the tests, and reads the expiry of the local
 * timestamp authority certificate that enhanced signatures carry. Make generates a new 256-bit key
 * pair on every call and signs the certificate with that same private key, so no separate issuer
 * key is involved. Callers get the private key back so they can sign CMS data that verifies
 * against the certificate.
 */
using Org.BouncyCastle.Asn1.CryptoPro;
using Org.BouncyCastle.Asn1.Rosstandart;
using Org.BouncyCastle.Asn1.X509;
using Org.BouncyCastle.Crypto;
using Org.BouncyCastle.Crypto.Generators;
using Org.BouncyCastle.Crypto.Operators;
using Org.BouncyCastle.Crypto.Parameters;
using Org.BouncyCastle.Math;
using Org.BouncyCastle.Security;
using Org.BouncyCastle.X509;

namespace Archive.Tests;

// Signer certificates for the tests' CMS signatures: GOST R 34.10-2012 with GOST R 34.11-2012.
public static class TestCertificates
{
    /// <summary>
    /// Validity starts one day before the current UTC time, so the certificate is already valid
    /// when it is used straight away; the caller chooses the end date.
    /// </summary>
    public static (X509Certificate Certificate, AsymmetricKeyParameter Key) Make(DateTime notAfter)
    {
        var paramSet = RosstandartObjectIdentifiers.id_tc26_gost_3410_12_256_paramSetA;
        var keys = new ECKeyPairGenerator("ECGOST3410");
        // Both the curve and the digest are the 256-bit tc26 variants, matching the 256-bit
        // signature algorithm named when the certificate is generated.
        keys.Init(new ECKeyGenerationParameters(new ECGost3410Parameters(new ECNamedDomainParameters(paramSet, ECGost3410NamedCurves.GetByOid(paramSet)),
            paramSet, RosstandartObjectIdentifiers.id_tc26_gost_3411_12_256, null), new SecureRandom()));
        var pair = keys.GenerateKeyPair();
        var generator = new X509V3CertificateGenerator();
        // The serial is fixed, so every certificate from Make has the same serial and issuer name.
        generator.SetSerialNumber(BigInteger.ValueOf(4660));
        generator.SetIssuerDN(new X509Name("C=RU, O=Archive, CN=Test CA"));
        generator.SetSubjectDN(new X509Name("CN=Signer"));
        generator.SetNotBefore(DateTime.UtcNow.AddDays(-1));
        generator.SetNotAfter(notAfter);
        generator.SetPublicKey(pair.Public);
        return (generator.Generate(new Asn1SignatureFactory("GOST3411-2012-256WITHECGOST3410-2012-256", pair.Private)), pair.Private);
    }

    // The expiry that enhancement reads from the CryptoPro stand-in's timestamps: its local TSA certificate, made by build.sh.
    public static DateTime LocalTsaNotAfter => System.Security.Cryptography.X509Certificates.X509Certificate2.CreateFromPem(
        File.ReadAllText(Path.Combine(Consumer.ConsumerServiceFixture.Repo, "stubs", "cryptopro", "bin", "tsa.crt"))).NotAfter;
}
