/* Stand-in for the CryptoPro CSP/CAdES SDK headers: the Windows-layout structures the archive's P/Invoke layer reads, shared by libcapi20 and libcades. */
#ifndef CAPI_STUB_H
#define CAPI_STUB_H
#include <stdint.h>
#include <stdlib.h>
#include <string.h>
#include <openssl/cms.h>
#include <openssl/x509.h>

typedef uint32_t DWORD;
typedef int BOOL;
#define API __attribute__((visibility("default")))

#define ERROR_MORE_DATA 234
#define E_INVALIDARG 0x80070057u
#define NTE_BAD_ALGID 0x80090008u
#define NTE_BAD_TYPE 0x8009000Au
#define NTE_BAD_KEYSET 0x80090016u
#define CRYPT_E_INVALID_INDEX 0x80091008u
#define CRYPT_E_ASN1_BADTAG 0x8009310Bu
#define CRYPT_E_NOT_FOUND 0x80092004u
#define TSP_E_RESPONSE 0xC3E80024u

typedef struct { DWORD cbData; unsigned char *pbData; } BLOB;
typedef struct { char *pszObjId; BLOB Parameters; } ALGORITHM_ID;
typedef struct { DWORD dwLowDateTime, dwHighDateTime; } FILETIME;
typedef struct { DWORD cbData; unsigned char *pbData; DWORD cUnusedBits; } BIT_BLOB;
typedef struct { char *pszObjId; BOOL fCritical; BLOB Value; } CERT_EXTENSION;
typedef struct {
    DWORD dwVersion; BLOB SerialNumber; ALGORITHM_ID SignatureAlgorithm; BLOB Issuer;
    FILETIME NotBefore, NotAfter; BLOB Subject; ALGORITHM_ID PublicKeyAlgorithm; BIT_BLOB PublicKey;
    BIT_BLOB IssuerUniqueId, SubjectUniqueId; DWORD cExtension; CERT_EXTENSION *rgExtension;
} CERT_INFO;
typedef struct { DWORD dwCertEncodingType; unsigned char *pbCertEncoded; DWORD cbCertEncoded; CERT_INFO *pCertInfo; void *hCertStore; } CERT_CONTEXT;
typedef struct { DWORD dwIdChoice; union { struct { BLOB Issuer, SerialNumber; } IssuerSerialNumber; BLOB KeyId; BLOB HashId; }; } CERT_ID;
typedef struct { DWORD cValue; BLOB *rgValue; } CADES_BLOB_ARRAY;

/* A message handle: the bytes given to CryptMsgUpdate and the CMS decoded from them. */
typedef struct { unsigned char *buf; size_t len; CMS_ContentInfo *cms; } MSG;

API void SetLastError(DWORD error);
#endif
