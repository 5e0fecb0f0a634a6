/*
 * Turns managed CAdES signing settings into a native CADES_SIGN_PARA for a single signing call.
 * Scalar fields are copied directly. The OCSP address list, the TSP connection block, the proxy
 * block and the extra parameters are written into unmanaged memory that this wrapper records in
 * private fields. The nested TSP and proxy wrappers build their own structures and keep owning the
 * memory those structures point to. Call MarshalStructure once, pass the result to native code,
 * then call Dispose, which frees every block and disposes both nested wrappers.
 */
using System;
using System.Runtime.InteropServices;
using System.Security.Cryptography.X509Certificates;
using Archive.Cryptography.Models;

namespace Archive.Cryptography.Helpers;

public class CadesSignParaWrapper : QSMarshalDisposer<CADES_SIGN_PARA>
{
    /// <summary>
    ///     Тип подписи.
    /// </summary>
    public int dwCadesType;

    /// <summary>
    ///     Сертификат подписывающей стороны.
    /// </summary>
    public X509Certificate2 pSignerCert;

    /// <summary>
    ///     Алгоритм хэширования. Должен быть валидным именем OID алгоритма хэширования.
    ///     Например, для алгоритмов семейства ГОСТ 34.11 - 2012 должно быть строковым
    ///     представлением чисел OID.
    ///     Если NULL, берется алгоритм из сертификата.
    /// </summary>
    public string szHashAlgorithm;

    /// <summary>
    ///     Keystore, содержащий дополнительные сертификаты создающего подпись(и).
    ///     Если NULL, то дополнительные сертификаты не добавляются(только для CADES_A1, CADES_X1, CADES_XL1, CADES_C и CADES_X_LONG_TYPE_1)
    /// </summary>
    public IntPtr hAdditionalStore;

    /// <summary>
    ///     Строка подключения к TSP-сервису.
    ///     Если NULL, то не используется TSP - сервер.
    /// </summary>
    public CadesServiceConnectionParaWrapper pTspConnectionPara;

    /// <summary>
    ///     Строка с адресом OCSP-сервисов в дополнение к указанным
    ///     в сертификате.
    ///     Если NULL, то OCSP-запросы будут формироваться на основе
    ///     нформации сертификата.
    /// </summary>
    public string[] AdditionlOcspServices;
    /// <summary>
    /// Native string pointers for each OCSP address, kept so Dispose can free them one by one.
    /// </summary>
    private IntPtr[]? _additionalOcspServiceAddresses;

    /// <summary>
    ///     Параметры прокси для сервера временных меток.
    ///     Если NULL, используется прямое соединение.
    /// </summary>
    public CadesProxyParaWrapper pProxyPara;

    /// <summary>
    ///     Расширенные параметры подписи.
    /// </summary>
    public CADES_EXTRA_PARA pExtraPara;

    private readonly IntPtr _bufSignerCert = IntPtr.Zero;
    private IntPtr _bufTspConnectionPara = IntPtr.Zero;
    private IntPtr _bufProxyPara = IntPtr.Zero;
    private IntPtr _bufExtraPara = IntPtr.Zero;

    /// <summary>
    /// Byte size of the native layout, placed in the structure's size field.
    /// </summary>
    private readonly int _dwSize = Marshal.SizeOf(typeof(CADES_SIGN_PARA));
    private IntPtr _additionalOcspServiceAddressesPtr = IntPtr.Zero;

    /// <summary>
    ///     Создает и возвращает структуру CADES_SIGN_PARA.
    /// </summary>
    /// <returns>Инициализированная структура CADES_SIGN_PARA.</returns>
    public override CADES_SIGN_PARA MarshalStructure()
    {
        var structure = new CADES_SIGN_PARA()
        {
            dwSize = _dwSize,
            dwCadesType = dwCadesType
        };

        if (pSignerCert != null)
        {
            // The Handle of an X509Certificate2 is its native certificate context, so the
            // certificate object must stay alive until the native call finishes.
            structure.pSignerCert = pSignerCert.Handle;
        }
        structure.szHashAlgorithm = szHashAlgorithm;
        structure.hAdditionalStore = hAdditionalStore;

        if (AdditionlOcspServices != null)
        {
            // Example: two addresses give two native strings, a pointer array of 2 × pointer size
            // bytes (16 in a 64-bit process), and a count of 2.
            structure.rgAdditionalOCSPServices = MarshalWideStringArray(AdditionlOcspServices);
            structure.cAdditionalOCSPServices = AdditionlOcspServices.Length;
        }

        if (pTspConnectionPara != null)
        {
            // The nested wrapper owns the URI string; only the copied structure lives in this
            // wrapper's HGlobal block.
            var tspParaStructure = pTspConnectionPara.MarshalStructure();
            _bufTspConnectionPara = Marshal.AllocHGlobal(Marshal.SizeOf(tspParaStructure));
            Marshal.StructureToPtr(tspParaStructure, _bufTspConnectionPara, false);
            structure.pTspConnectionPara = _bufTspConnectionPara;
        }

        if (pProxyPara != null)
        {
            var proxyParaStructure = pProxyPara.MarshalStructure();
            _bufProxyPara = Marshal.AllocHGlobal(Marshal.SizeOf(proxyParaStructure));
            Marshal.StructureToPtr(proxyParaStructure, _bufProxyPara, false);
            structure.pProxyPara = _bufProxyPara;
        }

        if (pExtraPara != null)
        {
            // pExtraPara is copied by value into CoTaskMem, so later changes to the managed object
            // are not seen by the native structure.
            _bufExtraPara = Marshal.AllocCoTaskMem(Marshal.SizeOf(pExtraPara));
            Marshal.StructureToPtr(pExtraPara, _bufExtraPara, false);
            structure.pCadesExtraPara = _bufExtraPara;
        }

        return structure;
    }

    /// <summary>
    ///     Выделяет неуправляемую память и подготавливает массив неуправляемых
    ///     строк PWSTR[] для передачи структуре.
    /// </summary>
    /// <param name="array">
    ///     Массив строк.
    /// </param>
    /// <returns>
    ///     Указатель на блок неуправляемой памяти с размещенным
    ///     массивом PWSTR[].
    /// </returns>
    private IntPtr MarshalWideStringArray(string[] array)
    {
        if (array == null)
        {
            return IntPtr.Zero;
        }
        // If either field is set, an earlier call already built the array, so throwing here stops
        // MarshalStructure from running twice.
        if (_additionalOcspServiceAddressesPtr != IntPtr.Zero ||
            _additionalOcspServiceAddresses != null)
        {
            throw new InvalidOperationException("MarshalWideStringArray: Parameter already initialized.");
        }

        _additionalOcspServiceAddresses = new IntPtr[array.Length];
        for (var i = 0; i < array.Length; i++)
        {
            _additionalOcspServiceAddresses[i] = CrossPlatformWideStringMarshaller.ToNative(array[i]);
        }
        // The pointer block is filled only after all strings are marshalled, so its entries are
        // the final native addresses.
        _additionalOcspServiceAddressesPtr = Marshal.AllocHGlobal(Marshal.SizeOf<IntPtr>() * array.Length);
        Marshal.Copy(_additionalOcspServiceAddresses, 0, _additionalOcspServiceAddressesPtr, array.Length);
        return _additionalOcspServiceAddressesPtr;
    }

    protected override void Dispose(bool disposing)
    {
        // Освобождение неуправляемых ресурсов
        if (_bufSignerCert != IntPtr.Zero)
        {
            Marshal.FreeHGlobal(_bufSignerCert);
        }

        if (_bufTspConnectionPara != IntPtr.Zero)
        {
            Marshal.FreeHGlobal(_bufTspConnectionPara);
        }

        if (_bufProxyPara != IntPtr.Zero)
        {
            Marshal.DestroyStructure<CADES_PROXY_PARA>(_bufProxyPara);
            Marshal.FreeHGlobal(_bufProxyPara);
        }

        if (_bufExtraPara != IntPtr.Zero)
        {
            Marshal.FreeCoTaskMem(_bufExtraPara);
        }

        // The strings are freed before the array that holds their pointers. Both steps use the
        // copies kept in managed fields and do not read the native block.
        if (_additionalOcspServiceAddresses != null)
        {
            foreach (var str in _additionalOcspServiceAddresses)
            {
                CrossPlatformWideStringMarshaller.Free(str);
            }
        }

        if (_additionalOcspServiceAddressesPtr != IntPtr.Zero)
        {
            Marshal.FreeHGlobal(_additionalOcspServiceAddressesPtr);
        }

        // The nested wrappers are disposed last. This releases the TSP URI string and the proxy
        // authentication block that the copied structures pointed to.
        pTspConnectionPara?.Dispose();
        pProxyPara?.Dispose();
    }
}
