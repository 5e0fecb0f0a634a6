/*
 * Verification parameters: size, encoding types, provider handle, signer certificate callback, its
 * argument, strong-sign parameters.
 */
namespace Archive.Cryptography.Models;

public struct CRYPT_VERIFY_MESSAGE_PARA
{
    public uint cbSize;

    public uint dwMsgAndCertEncodingType;

    public nint hCryptProv;

    public nint pfnGetSignerCertificate;

    public nint pvGetArg;

    public nint pStrongSignPara;
}
