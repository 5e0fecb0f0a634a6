/*
 * Builds a native CADES_PROXY_PARA from managed proxy settings. The optional authentication block
 * is copied into CoTaskMem memory that this wrapper owns and releases on Dispose. The returned
 * structure points into that memory, so it must be used before the wrapper is disposed.
 */
using System;
using System.Runtime.InteropServices;
using System.Security.Cryptography.X509Certificates;
using Archive.Cryptography.Logging;
using Archive.Cryptography.Models;

namespace Archive.Cryptography.Helpers;

public class CadesProxyParaWrapper : QSMarshalDisposer<CADES_PROXY_PARA>
{
    /// <summary>
    /// Byte size of the native layout, written into the structure's size field.
    /// </summary>
    public int dwSize = Marshal.SizeOf(typeof(CADES_PROXY_PARA));
    public required string wszProxyUri;
    public required CADES_AUTH_PARA pProxyAuthPara;

    private IntPtr _bufProxyAuthPara = IntPtr.Zero;
    private readonly IntPtr _bufSelf = IntPtr.Zero;

    /// <summary>
    ///     Создает и возвращает структуру CADES_PROXY_PARA.
    /// </summary>
    /// <returns>Инициализированная структура CADES_PROXY_PARA.</returns>
    public override CADES_PROXY_PARA MarshalStructure()
    {
        var cadesProxyPara = new CADES_PROXY_PARA()
        {
            dwSize = dwSize,
            wszProxyUri = wszProxyUri
        };

        if (pProxyAuthPara != null)
        {
            // fDeleteOld is false because the block is freshly allocated. Each call allocates
            // again and keeps only the latest pointer for Dispose.
            _bufProxyAuthPara = Marshal.AllocCoTaskMem(Marshal.SizeOf(pProxyAuthPara));
            Marshal.StructureToPtr(pProxyAuthPara, _bufProxyAuthPara, false);
            cadesProxyPara.pProxyAuthPara = _bufProxyAuthPara;
        }
        else
        {
            cadesProxyPara.pProxyAuthPara = IntPtr.Zero;
        }

        return cadesProxyPara;
    }

    protected override void Dispose(bool disposing)
    {
        if (_bufProxyAuthPara != IntPtr.Zero)
        {
            Marshal.DestroyStructure<CADES_AUTH_PARA>(_bufProxyAuthPara);
            Marshal.FreeCoTaskMem(_bufProxyAuthPara);
        }

        if (_bufSelf != IntPtr.Zero)
        {
            Marshal.FreeCoTaskMem(_bufSelf);
        }
    }
}
