/* Stand-in for CryptoPro's libcades over OpenSSL: reads archive timestamps and certificate values from a signer's unsigned attributes;
 * enhancement adds the timestamps the CAdES type calls for, RFC 3161 tokens from a local TSA (tsa.key, tsa.crt beside this library,
 * made by build.sh), since no TSP or OCSP server is reachable here. */
#define _GNU_SOURCE
#include <dlfcn.h>
#include <stdio.h>
#include <time.h>
#include <openssl/pem.h>
#include <openssl/rand.h>
#include <openssl/sha.h>
#include <openssl/ts.h>
#include "capi.h"

static const char *archive_timestamp_oids[] = { "1.2.840.113549.1.9.16.2.27", "1.2.840.113549.1.9.16.2.48", "0.4.0.1733.2.4", NULL };
static const char *certificate_values_oids[] = { "1.2.840.113549.1.9.16.2.23", NULL };
static const char *signature_timestamp_oid = "1.2.840.113549.1.9.16.2.14";

/* The fields of CADES_SIGN_PARA read here; signer, TSP and OCSP connection parameters are not used. */
typedef struct { DWORD dwSize, dwCadesType; } CADES_SIGN_PARA;
enum { CADES_BES = 1, CADES_T = 5, CADES_X_LONG_TYPE_1 = 93, CADES_A = 221 };

/* tsa.crt or (key set) tsa.key from the folder this library was loaded from. */
static void *read_pem(const char *name, int key)
{
    Dl_info self;
    char path[4096];
    if (!dladdr((void *)read_pem, &self)) return NULL;
    const char *slash = strrchr(self.dli_fname, '/');
    snprintf(path, sizeof path, "%.*s%s", slash ? (int)(slash - self.dli_fname + 1) : 0, self.dli_fname, name);
    FILE *f = fopen(path, "r");
    void *v = !f ? NULL : key ? (void *)PEM_read_PrivateKey(f, NULL, NULL, NULL) : (void *)PEM_read_X509(f, NULL, NULL, NULL);
    if (f) fclose(f);
    return v;
}

static ASN1_INTEGER *random_serial(TS_RESP_CTX *ctx, void *data)
{
    uint64_t v = 0;
    RAND_bytes((unsigned char *)&v, sizeof v);
    ASN1_INTEGER *serial = ASN1_INTEGER_new();
    ASN1_INTEGER_set_uint64(serial, v >> 1);
    return serial;
}

/* Adds to the signer an attribute oid holding a timestamp token of the local TSA over the SHA-256 digest md. */
static BOOL add_timestamp(CMS_SignerInfo *si, const char *oid, unsigned char md[SHA256_DIGEST_LENGTH])
{
    X509 *cert = read_pem("tsa.crt", 0);
    EVP_PKEY *key = read_pem("tsa.key", 1);
    if (!cert || !key) { X509_free(cert); EVP_PKEY_free(key); SetLastError(NTE_BAD_KEYSET); return 0; }
    TS_REQ *req = TS_REQ_new();
    TS_MSG_IMPRINT *imprint = TS_MSG_IMPRINT_new();
    X509_ALGOR *alg = X509_ALGOR_new();
    X509_ALGOR_set0(alg, OBJ_nid2obj(NID_sha256), V_ASN1_NULL, NULL);
    TS_MSG_IMPRINT_set_algo(imprint, alg);
    TS_MSG_IMPRINT_set_msg(imprint, md, SHA256_DIGEST_LENGTH);
    TS_REQ_set_version(req, 1);
    TS_REQ_set_msg_imprint(req, imprint);
    TS_REQ_set_cert_req(req, 1);
    TS_RESP_CTX *ctx = TS_RESP_CTX_new();
    ASN1_OBJECT *policy = OBJ_txt2obj("2.5.29.32.0", 1);
    TS_RESP_CTX_set_signer_cert(ctx, cert);
    TS_RESP_CTX_set_signer_key(ctx, key);
    TS_RESP_CTX_set_signer_digest(ctx, EVP_sha256());
    TS_RESP_CTX_set_def_policy(ctx, policy);
    TS_RESP_CTX_add_md(ctx, EVP_sha256());
    TS_RESP_CTX_set_clock_precision_digits(ctx, 6);
    TS_RESP_CTX_set_serial_cb(ctx, random_serial, NULL);
    BIO *in = BIO_new(BIO_s_mem());
    i2d_TS_REQ_bio(in, req);
    TS_RESP *resp = TS_RESP_create_response(ctx, in);
    PKCS7 *token = resp && ASN1_INTEGER_get(TS_STATUS_INFO_get0_status(TS_RESP_get_status_info(resp))) == TS_STATUS_GRANTED ? TS_RESP_get_token(resp) : NULL;
    unsigned char *der = NULL;
    int len = token ? i2d_PKCS7(token, &der) : -1;
    BOOL ok = len > 0 && CMS_unsigned_add1_attr_by_txt(si, oid, V_ASN1_SEQUENCE, der, len);
    OPENSSL_free(der);
    TS_RESP_free(resp);
    BIO_free(in);
    ASN1_OBJECT_free(policy);
    TS_RESP_CTX_free(ctx);
    X509_ALGOR_free(alg);
    TS_MSG_IMPRINT_free(imprint);
    TS_REQ_free(req);
    X509_free(cert);
    EVP_PKEY_free(key);
    if (!ok) SetLastError(TSP_E_RESPONSE);
    return ok;
}

/* Moves *p into the DER element there (past its header) or past the whole element. */
static int step(const unsigned char **p, const unsigned char *end, int into)
{
    long len;
    int tag, cls;
    if (*p >= end || ASN1_get_object(p, &len, &tag, &cls, end - *p) & 0x80) return 0;
    if (!into) *p += len;
    return 1;
}

/* Archive-time-stamp v2 imprint: SHA-256 over encapContentInfo, certificates and crls as encoded, then the fields of the signer's
 * SignerInfo with all its attributes (detached content is bound through the signer's message digest). */
static BOOL archive_digest(CMS_ContentInfo *cms, DWORD index, unsigned char md[SHA256_DIGEST_LENGTH])
{
    unsigned char *der = NULL;
    int n = i2d_CMS_ContentInfo(cms, &der);
    const unsigned char *p = der, *end = der + (n > 0 ? n : 0), *start;
    EVP_MD_CTX *ctx = EVP_MD_CTX_new();
    /* into ContentInfo, past contentType, into [0] and SignedData, past version and digestAlgorithms */
    int ok = EVP_DigestInit_ex(ctx, EVP_sha256(), NULL) && step(&p, end, 1) && step(&p, end, 0) && step(&p, end, 1) && step(&p, end, 1)
        && step(&p, end, 0) && step(&p, end, 0);
    while (ok && p < end && *p != 0x31) { start = p; ok = step(&p, end, 0) && EVP_DigestUpdate(ctx, start, p - start); }
    ok = ok && step(&p, end, 1);
    for (DWORD i = 0; ok && i < index; i++) ok = step(&p, end, 0);
    start = p;
    ok = ok && step(&p, end, 0) && step(&start, end, 1) && EVP_DigestUpdate(ctx, start, p - start) && EVP_DigestFinal_ex(ctx, md, NULL);
    EVP_MD_CTX_free(ctx);
    OPENSSL_free(der);
    if (!ok) SetLastError(CRYPT_E_ASN1_BADTAG);
    return ok;
}

/* T and X Long Type 1 get a signature timestamp (when the signer has none), A that and a new archive timestamp v2. */
API BOOL CadesMsgEnhanceSignature(MSG *m, DWORD signer, const CADES_SIGN_PARA *para)
{
    STACK_OF(CMS_SignerInfo) *signers = m && m->cms ? CMS_get0_SignerInfos(m->cms) : NULL;
    DWORD type = para ? para->dwCadesType & 0xFFFF : 0;
    if (!signers || (type != CADES_BES && type != CADES_T && type != CADES_X_LONG_TYPE_1 && type != CADES_A)) { SetLastError(E_INVALIDARG); return 0; }
    if ((int)signer >= sk_CMS_SignerInfo_num(signers)) { SetLastError(CRYPT_E_INVALID_INDEX); return 0; }
    CMS_SignerInfo *si = sk_CMS_SignerInfo_value(signers, signer);
    unsigned char md[SHA256_DIGEST_LENGTH];
    ASN1_OBJECT *oid = OBJ_txt2obj(signature_timestamp_oid, 1);
    int stamped = CMS_unsigned_get_attr_by_OBJ(si, oid, -1) >= 0;
    ASN1_OBJECT_free(oid);
    if (type != CADES_BES && !stamped) {
        ASN1_OCTET_STRING *signature = CMS_SignerInfo_get0_signature(si);
        SHA256(ASN1_STRING_get0_data(signature), ASN1_STRING_length(signature), md);
        if (!add_timestamp(si, signature_timestamp_oid, md)) return 0;
    }
    return type != CADES_A || (archive_digest(m->cms, signer, md) && add_timestamp(si, archive_timestamp_oids[1], md));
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

/* A timestamp token's genTime in seconds with its fraction; 0 for a value that is no timestamp token. */
static double gen_time(const BLOB *b)
{
    const unsigned char *p = b->pbData;
    PKCS7 *token = d2i_PKCS7(NULL, &p, b->cbData);
    TS_TST_INFO *info = token ? PKCS7_to_TS_TST_INFO(token) : NULL;
    const ASN1_GENERALIZEDTIME *t = info ? TS_TST_INFO_get_time(info) : NULL;
    struct tm tm;
    double v = t && ASN1_TIME_to_tm(t, &tm) ? (double)timegm(&tm) : 0;
    const char *dot = t ? memchr(ASN1_STRING_get0_data(t), '.', ASN1_STRING_length(t)) : NULL;
    if (dot) v += atof(dot);
    TS_TST_INFO_free(info);
    PKCS7_free(token);
    return v;
}

/* Flag 1 (CADES_ATS_ORDER_BY_DATE_ASC) orders the timestamps by genTime, oldest first. */
API BOOL CadesMsgGetArchiveTimestamps(MSG *m, DWORD signer, DWORD flags, const void *para, CADES_BLOB_ARRAY **out)
{
    if (!attribute_values(m, signer, archive_timestamp_oids, 0, out)) return 0;
    BLOB *v = (*out)->rgValue;
    for (DWORD i = 1; (flags & 1) && i < (*out)->cValue; i++)
        for (DWORD j = i; j > 0 && gen_time(&v[j - 1]) > gen_time(&v[j]); j--) { BLOB t = v[j]; v[j] = v[j - 1]; v[j - 1] = t; }
    return 1;
}

API BOOL CadesMsgGetCertificateValues(MSG *m, DWORD signer, CADES_BLOB_ARRAY **out)
{
    return attribute_values(m, signer, certificate_values_oids, 1, out);
}

API BOOL CadesFreeBlobArray(CADES_BLOB_ARRAY *arr) { free(arr); return 1; }
