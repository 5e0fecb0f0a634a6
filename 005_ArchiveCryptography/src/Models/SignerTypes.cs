/*
 * Signer kinds numbered 1 to 4, since later members count up from one.
 */
namespace Archive.Cryptography.Models;

public enum SignerTypes : uint
{
    CMSG_VERIFY_SIGNER_PUBKEY = 1,

    CMSG_VERIFY_SIGNER_CERT,

    CMSG_VERIFY_SIGNER_CHAIN,

    CMSG_VERIFY_SIGNER_NULL
}
