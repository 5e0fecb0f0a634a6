/* Stand-in for CryptoPro's libcades over OpenSSL: reads archive timestamps and certificate values from a signer's unsigned attributes; enhancement leaves the message as given (no TSP/OCSP server is reachable here). */
#include "capi.h"

static const char *archive_timestamp_oids[] = { "1.2.840.113549.1.9.16.2.27", "1.2.840.113549.1.9.16.2.48", "0.4.0.1733.2.4", NULL };
static const char *certificate_values_oids[] = { "1.2.840.113549.1.9.16.2.23", NULL };

API BOOL CadesMsgEnhanceSignature(MSG *m, DWORD signer, const void *para)
{
    if (m && m->cms) return 1;
    SetLastError(E_INVALIDARG);
    return 0;
}

/* Packs the DER of each value of the signer's unsigned attributes named in oids into one CADES_BLOB_ARRAY block;
 * with split set, each value is a SEQUENCE OF certificates and every certificate becomes one blob. */
static BOOL attribute_values(MSG *m, DWORD index, const char **oids, int split, CADES_BLOB_ARRAY **out)
{
    STACK_OF(CMS_SignerInfo) *signers = m && m->cms ? CMS_get0_SignerInfos(m->cms) : NULL;
    if (!signers || (int)index >= sk_CMS_SignerInfo_num(signers)) { SetLastError(CRYPT_E_INVALID_INDEX); return 0; }
    CMS_SignerInfo *si = sk_CMS_SignerInfo_value(signers, index);
    unsigned char *items[256];
    size_t lens[256], n = 0, total = 0;
    for (int i = 0; i < CMS_unsigned_get_attr_count(si); i++) {
        X509_ATTRIBUTE *attr = CMS_unsigned_get_attr(si, i);
        char oid[128];
        OBJ_obj2txt(oid, sizeof oid, X509_ATTRIBUTE_get0_object(attr), 1);
        int match = 0;
        for (const char **o = oids; *o; o++) match |= !strcmp(*o, oid);
        for (int v = 0; match && v < X509_ATTRIBUTE_count(attr) && n < 256; v++) {
            ASN1_TYPE *t = X509_ATTRIBUTE_get0_type(attr, v);
            if (!split) { items[n] = NULL; total += lens[n] = i2d_ASN1_TYPE(t, &items[n]); n++; continue; }
            if (t->type != V_ASN1_SEQUENCE) continue;
            const unsigned char *p = t->value.sequence->data, *end = p + t->value.sequence->length;
            long len; int tag, cls;
            ASN1_get_object(&p, &len, &tag, &cls, end - p);
            while (p < end && n < 256) {
                const unsigned char *start = p;
                X509 *x = d2i_X509(NULL, &p, end - p);
                if (!x) break;
                X509_free(x);
                lens[n] = p - start;
                items[n] = OPENSSL_memdup(start, lens[n]);
                total += lens[n++];
            }
        }
    }
    CADES_BLOB_ARRAY *arr = malloc(sizeof *arr + n * sizeof(BLOB) + total);
    unsigned char *data = (unsigned char *)((BLOB *)(arr + 1) + n);
    arr->cValue = (DWORD)n;
    arr->rgValue = (BLOB *)(arr + 1);
    for (size_t i = 0; i < n; i++) {
        memcpy(data, items[i], lens[i]);
        arr->rgValue[i] = (BLOB){ (DWORD)lens[i], data };
        data += lens[i];
        OPENSSL_free(items[i]);
    }
    *out = arr;
    return 1;
}

API BOOL CadesMsgGetArchiveTimestamps(MSG *m, DWORD signer, DWORD flags, const void *para, CADES_BLOB_ARRAY **out)
{
    return attribute_values(m, signer, archive_timestamp_oids, 0, out);
}

API BOOL CadesMsgGetCertificateValues(MSG *m, DWORD signer, CADES_BLOB_ARRAY **out)
{
    return attribute_values(m, signer, certificate_values_oids, 1, out);
}

API BOOL CadesFreeBlobArray(CADES_BLOB_ARRAY *arr) { free(arr); return 1; }
