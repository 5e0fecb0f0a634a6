/*
 * Represents an X.500 distinguished name and splits it into its name components. Text input is
 * encoded with CertStrToNameW and then decoded with CryptDecodeObject, while byte input is decoded
 * directly. Both paths read the decoded name through CertNameInfo and keep the first attribute of
 * each relative name. The constructor derives the text, the bytes and the parsed list from its
 * input and keeps all three.
 */
using System.Collections.Generic;
using System.Linq;
using Archive.Cryptography.Helpers;
using static Archive.Cryptography.Helpers.CrossPlatformWideStringMarshaller;
using static Archive.Cryptography.Helpers.NativeMethods;

namespace Archive.Cryptography.Models;

/// <summary>
/// RFC 5280, Section 4.1.2.4
/// https://datatracker.ietf.org/doc/html/rfc5280#section-4.1.2.4
/// </summary>
public class DistinguishedName
{
    private readonly string _valueString;
    private readonly byte[] _valueBytes;

    public List<SubjectNameComponent> RelativeDistinguishedNames { get; }

    public DistinguishedName(string distinguishedName)
    {
        // Empty or whitespace-only text is rejected before any native call.
        if (string.IsNullOrWhiteSpace(distinguishedName))
        {
            throw new ArgumentNullException(nameof(distinguishedName));
        }
        _valueString = distinguishedName;
        RelativeDistinguishedNames = Parse(_valueString);
        _valueBytes = GetBytes(_valueString);
    }

    public DistinguishedName(byte[] distinguishedNameWideString)
    {
        _valueBytes = distinguishedNameWideString;
        RelativeDistinguishedNames = Parse(_valueBytes);
        _valueString = GetString(_valueBytes); 
    }

    /// <summary>
    /// Returns the value of the first component whose OID is the common-name OID, or null when
    /// there is none.
    /// </summary>
    public string GetCn() => RelativeDistinguishedNames.FirstOrDefault(x => x.Oid == szOID_COMMON_NAME)?.Value;
    // ReSharper disable once MemberCanBePrivate.Global
    public string GetFull() => _valueString;

    private static List<SubjectNameComponent> Parse(string distinguishedName)
    {
        var result = new List<SubjectNameComponent>();
        // The text is converted to a native wide string whose memory is released when this scope
        // ends.
        using var dnBlob = new HGlobalSafeHandle(ToNative(distinguishedName));
        int pcbStructInfo = 0;
        // Called first with a null buffer so that pcbStructInfo receives the encoded size; the
        // second call fills a buffer of exactly that size.
        if (!CertStrToNameW(X509_ASN_ENCODING, (nint)dnBlob, CERT_X500_NAME_STR, 0, null, ref pcbStructInfo, 0))
        {
            var lastError = GetLastError();
            throw new InvalidOperationException($"Error. Unable to encode distinguished name from certificate. Error code: {lastError:x8}.");
        }
        var abData = new byte[pcbStructInfo];
        if (!CertStrToNameW(X509_ASN_ENCODING, (nint)dnBlob, CERT_X500_NAME_STR, 0, abData, ref pcbStructInfo, 0))
        {
            var lastError = GetLastError();
            throw new InvalidOperationException($"Error. Unable to encode distinguished name from certificate. Error code: {lastError:x8}.");
        }
        // The decode step repeats the size-then-fill pattern with the structure type passed as 20,
        // this time sizing the decoded structure instead of the encoding.
        pcbStructInfo = 0;
        if (!CryptDecodeObject(X509_ASN_ENCODING | PKCS_7_ASN_ENCODING, (nint)20, abData, abData.Length, 0, 0, ref pcbStructInfo))
        {
            var lastError = GetLastError();
            throw new InvalidOperationException($"Error. Unable to decode distinguished name. Error code: {lastError:x8}.");
        }

        var dnBytes = new HGlobalSafeHandle(pcbStructInfo);
        try
        {
            if (!CryptDecodeObject(X509_ASN_ENCODING | PKCS_7_ASN_ENCODING, (nint)20, abData, abData.Length, 0, (nint)dnBytes, ref pcbStructInfo))
            {
                var lastError = GetLastError();
                throw new InvalidOperationException($"Error. Unable to decode distinguished name. Error code: {lastError:x8}.");
            }
            // CertNameInfo reads the decoded structure from dnBytes, which stays allocated until
            // the finally block.
            var nameInfo = new CertNameInfo((nint)dnBytes);
            foreach (var rdn in nameInfo.CertRdns)
            {
                // Relative names without attributes are skipped, and only the first attribute of a
                // multi-valued one is kept, so the result can have fewer entries than the name has
                // values.
                if (rdn.Attributes.Count == 0) continue;
                var firstRdn = rdn.Attributes[0];
                // Each attribute value's bytes are turned into text with GetString.
                var value = GetString(firstRdn.Value.Data);
                result.Add(new SubjectNameComponent(firstRdn.Oid, value));
            }
            return result;
        }
        finally
        {
            // Frees the decoded buffer on both the success path and the error path.
            dnBytes?.Dispose();
        }
    }

    /// <summary>
    /// Takes the bytes as an already encoded name and skips the text-encoding step; otherwise it
    /// matches the text overload.
    /// </summary>
    private static List<SubjectNameComponent> Parse(byte[] distinguishedName)
    {
        var result = new List<SubjectNameComponent>();
        int pcbStructInfo = 0;

        if (!CryptDecodeObject(X509_ASN_ENCODING | PKCS_7_ASN_ENCODING, (nint)20, distinguishedName, distinguishedName.Length, 0, 0, ref pcbStructInfo))
        {
            var lastError = GetLastError();
            throw new InvalidOperationException($"Error. Unable to decode distinguished name. Error code: {lastError:x8}.");
        }

        var dnBytes = new HGlobalSafeHandle(pcbStructInfo);
        try
        {
            if (!CryptDecodeObject(X509_ASN_ENCODING | PKCS_7_ASN_ENCODING, (nint)20, distinguishedName, distinguishedName.Length, 0, (nint)dnBytes, ref pcbStructInfo))
            {
                var lastError = GetLastError();
                throw new InvalidOperationException($"Error. Unable to decode distinguished name. Error code: {lastError:x8}.");
            }
            var nameInfo = new CertNameInfo((nint)dnBytes);
            foreach (var rdn in nameInfo.CertRdns)
            {
                if (rdn.Attributes.Count == 0) continue;
                var firstRdn = rdn.Attributes[0];
                var value = GetString(firstRdn.Value.Data);
                result.Add(new SubjectNameComponent(firstRdn.Oid, value));
            }
            return result;
        }
        finally
        {
            dnBytes?.Dispose();
        }
    }
}
