/*
 * Builds a native CADES_SERVICE_CONNECTION_PARA that holds the timestamp (TSP) service address as
 * a native wide string. This wrapper allocates that string and frees it on Dispose. The structure
 * can be built only once per instance and is valid only until Dispose releases the string.
 */
using System;
using System.Runtime.InteropServices;
using Archive.Cryptography.Models;

namespace Archive.Cryptography.Helpers;

public class CadesServiceConnectionParaWrapper : QSMarshalDisposer<CADES_SERVICE_CONNECTION_PARA>
{
    private readonly int _size = Marshal.SizeOf<CADES_SERVICE_CONNECTION_PARA>();

    public string TspService;
    private IntPtr _tspServicePtr = IntPtr.Zero;

    /// <summary>
    ///     Создает и возвращает структуру CADES_SERVICE_CONNECTION_PARA.
    /// </summary>
    /// <returns>Инициализированная структура CADES_SERVICE_CONNECTION_PARA.</returns>
    public override CADES_SERVICE_CONNECTION_PARA MarshalStructure()
    {
        // A non-zero pointer means the string was already allocated, so a second call throws
        // instead of allocating another.
        if (_tspServicePtr != IntPtr.Zero)
        {
            throw new InvalidOperationException("Error. CADES_SERVICE_CONNECTION_PARA structure is already initialized.");
        }

        var structure = new CADES_SERVICE_CONNECTION_PARA() { dwSize = _size };
        _tspServicePtr = CrossPlatformWideStringMarshaller.ToNative(TspService);
        structure.wszUri = _tspServicePtr;

        return structure;
    }

    protected override void Dispose(bool disposing)
    {
        // Освобождение неуправляемых ресурсов
        if (_tspServicePtr != IntPtr.Zero)
        {
            CrossPlatformWideStringMarshaller.Free(_tspServicePtr);
        }
    }
}
