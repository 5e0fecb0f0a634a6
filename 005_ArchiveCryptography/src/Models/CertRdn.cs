/*
 * Copies decoded X.500 name components out of native memory into managed objects. CertRdn walks a
 * native array of attributes and wraps each one in CertRdnAttr, which copies the attribute value
 * bytes into a CryptDataBlob. FILETIME converts file times to and from .NET time values, and the
 * two blob structs copy their counted native bytes into managed arrays.
 */
using System.Collections.Generic;
using System.Runtime.InteropServices;
using Archive.Cryptography.Helpers;

namespace Archive.Cryptography.Models;

public class CertRdn : QSMarshalDisposer<CERT_RDN>
{
    public List<CertRdnAttr> Attributes { get; }

    public CertRdn(CERT_RDN unmanaged)
    {
        Attributes = new List<CertRdnAttr>();
        // Attributes sit back to back, so the i-th one starts at rgRDNAttr plus i times the
        // structure size; when cRDNAttr is zero the list stays empty.
        for (var i = 0; i < unmanaged.cRDNAttr; i++)
        {
            var attr = new CertRdnAttr(Marshal.PtrToStructure<CERT_RDN_ATTR>(unmanaged.rgRDNAttr + i * Marshal.SizeOf<CERT_RDN_ATTR>()));
            Attributes.Add(attr);
        }
    }
}

public class CertRdnAttr : QSMarshalDisposer<CERT_RDN_ATTR>
{
    public string Oid { get; }

    public int ValueType { get; }

    public CryptDataBlob Value { get; }

    public CertRdnAttr(CERT_RDN_ATTR unmanaged)
    {
        Value = new CryptDataBlob(unmanaged.Value);
        ValueType = unmanaged.dwValueType;
        Oid = unmanaged.pszObjId;
    }
}

#pragma warning disable CA1069 // Значения enum-типов не должны дублироваться

[StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
#pragma warning restore
public struct FILETIME
{
    public uint ftTimeLow;
    public uint ftTimeHigh;
    /// <summary>
    /// Example: ftTimeHigh 1 and ftTimeLow 2 give 4294967298 intervals of 100 ns; because ftTimeLow
    /// is unsigned it adds without sign extension, and FromFileTime returns the result in the local
    /// offset.
    /// </summary>
    public DateTimeOffset ToDateTimeOffset() => DateTimeOffset.FromFileTime(((long)ftTimeHigh << 32) + ftTimeLow);

    public static FILETIME FromDateTime(DateTime dt)
    {
        // ToFileTime converts a local DateTime to UTC first; the low 32 bits of the result go to
        // ftTimeLow and the high 32 bits to ftTimeHigh.
        var fileTime = dt.ToFileTime();
        return new FILETIME
        {
            ftTimeLow = (uint)fileTime,
            ftTimeHigh = (uint)(fileTime >> 32)
        };
    }
}


public struct DATA_BLOB
{
    public uint cbData;
    public nint pbData;

    public byte[] ToByteArray()
    {
        // A zero count returns an empty array without reading pbData, which may then be null.
        if (cbData == 0)
        {
            return Array.Empty<byte>();
        }
        var data = new byte[cbData];
        Marshal.Copy(pbData, data, 0, (int)cbData);
        return data;
    }

    public DATA_BLOB(nint handle, uint size)
    {
        cbData = size;
        pbData = handle;
    }
}

#pragma warning disable CA1907
// ReSharper disable once IdentifierTypo
/// <summary>
/// Структура необходима для маршалинга в/из неуправляемого кода. Представляет строку битов и количество неиспользованных бит в последнем байте
/// </summary>
// ReSharper disable once InconsistentNaming
public struct CRYPT_BIT_BLOB
{
    /// <summary>
    /// Количество байт в массиве
    /// </summary>
    public int cbData;

    /// <summary>
    /// Указатель на контейнер блоба
    /// </summary>
    public nint pbData;

    /// <summary>
    /// Количество неиспользуемых битов в последнем байте блоба
    /// </summary>
    public int cUnusedBits;

    public byte[] ToByteArray()
    {
        // Copies whole bytes only; cUnusedBits is not applied, so any masking of the last byte is
        // left to the caller.
        var size = cbData;
        var data = new byte[size];
        Marshal.Copy(pbData, data, 0, size);
        return data;
    }
}
#pragma warning restore
