/* Stand-in for CryptoPro CSP's libcapi20: the CryptoAPI entry points the archive calls, done for real over OpenSSL (hashes incl. GOST R 34.11-2012 and 34.11-94 via gostprov, certificates, CMS messages). */
#include <errno.h>
#include <pthread.h>
#include <stdio.h>
#include <time.h>
#include <wchar.h>
#include <openssl/evp.h>
#include <openssl/provider.h>
#include "capi.h"

static __thread DWORD last_error;
static OSSL_LIB_CTX *hash_ctx;

/* The error is also left in errno, where .NET reads it for Marshal.GetLastWin32Error. */
API void SetLastError(DWORD error) { last_error = error; errno = (int)error; }
API DWORD GetLastError(void) { return last_error; }
static BOOL fail(DWORD error) { SetLastError(error); return 0; }

__attribute__((constructor)) static void load_providers(void)
{
    hash_ctx = OSSL_LIB_CTX_new();
    OSSL_PROVIDER_load(hash_ctx, "default");
    OSSL_PROVIDER_load(hash_ctx, "gostprov");
}

/* Two passes over one builder: with base NULL it only counts the bytes, then it fills the caller's buffer. */
typedef struct { unsigned char *base; size_t used; } arena;
typedef void (*builder)(arena *, void *);

static void *put(arena *a, const void *src, size_t n)
{
    size_t off = (a->used + 7) & ~(size_t)7;
    a->used = off + n;
    if (!a->base) return NULL;
    if (src) memcpy(a->base + off, src, n);
    return a->base + off;
}

static void blob(arena *a, BLOB *b, const void *src, size_t n)
{
    void *p = put(a, src, n);
    if (b) { b->cbData = (DWORD)n; b->pbData = p; }
}

static char *oid_text(arena *a, const ASN1_OBJECT *obj)
{
    char buf[128];
    OBJ_obj2txt(buf, sizeof buf, obj, 1);
    return put(a, buf, strlen(buf) + 1);
}

static BOOL out_bytes(void *pv, DWORD *pcb, const void *src, size_t n)
{
    if (pv && *pcb < n) { *pcb = (DWORD)n; return fail(ERROR_MORE_DATA); }
    if (pv) memcpy(pv, src, n);
    *pcb = (DWORD)n;
    return 1;
}

static BOOL out_built(void *pv, DWORD *pcb, builder f, void *ctx)
{
    arena count = { NULL, 0 };
    f(&count, ctx);
    if (pv && *pcb < count.used) { *pcb = (DWORD)count.used; return fail(ERROR_MORE_DATA); }
    if (pv) { arena fill = { pv, 0 }; memset(pv, 0, count.used); f(&fill, ctx); }
    *pcb = (DWORD)count.used;
    return 1;
}

#define FIELD(s, f) ((s) ? &(s)->f : NULL)

static FILETIME filetime(const ASN1_TIME *t)
{
    struct tm tm;
    ASN1_TIME_to_tm(t, &tm);
    uint64_t v = ((uint64_t)timegm(&tm) + 11644473600ULL) * 10000000ULL;
    return (FILETIME){ (DWORD)v, (DWORD)(v >> 32) };
}

static void name_and_serial(arena *a, BLOB *issuer, BLOB *serial, const X509_NAME *name, const ASN1_INTEGER *sn)
{
    unsigned char *der = NULL;
    int len = i2d_X509_NAME(name, &der);
    blob(a, issuer, der, len);
    OPENSSL_free(der);
    blob(a, serial, ASN1_STRING_get0_data(sn), ASN1_STRING_length(sn));
}

static CERT_INFO *cert_info(arena *a, X509 *x)
{
    CERT_INFO *ci = put(a, NULL, sizeof *ci);
    int n = X509_get_ext_count(x);
    if (ci) { ci->dwVersion = (DWORD)X509_get_version(x); ci->NotBefore = filetime(X509_get0_notBefore(x)); ci->NotAfter = filetime(X509_get0_notAfter(x)); }
    name_and_serial(a, FIELD(ci, Issuer), FIELD(ci, SerialNumber), X509_get_issuer_name(x), X509_get0_serialNumber(x));
    unsigned char *der = NULL;
    int len = i2d_X509_NAME(X509_get_subject_name(x), &der);
    blob(a, FIELD(ci, Subject), der, len);
    OPENSSL_free(der);
    CERT_EXTENSION *ext = put(a, NULL, n * sizeof *ext);
    if (ci) { ci->cExtension = n; ci->rgExtension = ext; }
    for (int i = 0; i < n; i++) {
        X509_EXTENSION *e = X509_get_ext(x, i);
        CERT_EXTENSION *out = ext ? ext + i : NULL;
        char *oid = oid_text(a, X509_EXTENSION_get_object(e));
        ASN1_OCTET_STRING *value = X509_EXTENSION_get_data(e);
        if (out) { out->pszObjId = oid; out->fCritical = X509_EXTENSION_get_critical(e); }
        blob(a, FIELD(out, Value), ASN1_STRING_get0_data(value), ASN1_STRING_length(value));
    }
    return ci;
}

/* ---- certificates ---- */

typedef struct { X509 *x; const unsigned char *der; int len; } cert_src;

static void build_cert_context(arena *a, void *ctx)
{
    cert_src *c = ctx;
    CERT_CONTEXT *cc = put(a, NULL, sizeof *cc);
    unsigned char *enc = put(a, c->der, c->len);
    CERT_INFO *ci = cert_info(a, c->x);
    if (cc) { cc->dwCertEncodingType = 0x10001; cc->pbCertEncoded = enc; cc->cbCertEncoded = c->len; cc->pCertInfo = ci; }
}

API const CERT_CONTEXT *CertCreateCertificateContext(DWORD enc, const unsigned char *pb, DWORD cb)
{
    const unsigned char *p = pb;
    cert_src c = { d2i_X509(NULL, &p, cb), pb, (int)cb };
    if (!c.x) { fail(CRYPT_E_ASN1_BADTAG); return NULL; }
    arena a = { NULL, 0 };
    build_cert_context(&a, &c);
    a.base = calloc(1, a.used);
    a.used = 0;
    build_cert_context(&a, &c);
    X509_free(c.x);
    return (CERT_CONTEXT *)a.base;
}

API BOOL CertFreeCertificateContext(const CERT_CONTEXT *cc) { free((void *)cc); return 1; }

static BOOL blob_eq(const BLOB *x, const BLOB *y)
{
    return x->cbData == y->cbData && memcmp(x->pbData, y->pbData, x->cbData) == 0;
}

API BOOL CertCompareCertificate(DWORD enc, const CERT_INFO *a, const CERT_INFO *b)
{
    return blob_eq(&a->Issuer, &b->Issuer) && blob_eq(&a->SerialNumber, &b->SerialNumber);
}

/* ---- names: CERT_NAME_INFO with UTF-32 values (X509_UNICODE_NAME), and X500 strings to DER ---- */

typedef struct { DWORD cRDN; void *rgRDN; } NAME_INFO;
typedef struct { DWORD cRDNAttr; void *rgRDNAttr; } RDN;
typedef struct { char *pszObjId; DWORD dwValueType; BLOB Value; } RDN_ATTR;

static void build_name_info(arena *a, void *ctx)
{
    X509_NAME *name = ctx;
    int n = X509_NAME_entry_count(name);
    int rdns = n ? X509_NAME_ENTRY_set(X509_NAME_get_entry(name, n - 1)) + 1 : 0;
    NAME_INFO *ni = put(a, NULL, sizeof *ni);
    RDN *rdn = put(a, NULL, rdns * sizeof *rdn);
    if (ni) { ni->cRDN = rdns; ni->rgRDN = rdn; }
    for (int r = 0, i = 0; r < rdns; r++) {
        int k = 0;
        while (i + k < n && X509_NAME_ENTRY_set(X509_NAME_get_entry(name, i + k)) == r) k++;
        RDN_ATTR *attr = put(a, NULL, k * sizeof *attr);
        if (rdn) { rdn[r].cRDNAttr = k; rdn[r].rgRDNAttr = attr; }
        for (int j = 0; j < k; j++, i++) {
            X509_NAME_ENTRY *e = X509_NAME_get_entry(name, i);
            RDN_ATTR *at = attr ? attr + j : NULL;
            char *oid = oid_text(a, X509_NAME_ENTRY_get_object(e));
            unsigned char *utf8 = NULL;
            int len = ASN1_STRING_to_UTF8(&utf8, X509_NAME_ENTRY_get_data(e));
            wchar_t *wide = calloc(len + 1, sizeof(wchar_t));
            size_t chars = 0;
            for (int p = 0; p < len; chars++) {
                unsigned c = utf8[p++];
                int extra = c >= 0xF0 ? 3 : c >= 0xE0 ? 2 : c >= 0xC0 ? 1 : 0;
                c &= extra ? 0x3F >> extra : 0x7F;
                while (extra-- && p < len) c = (c << 6) | (utf8[p++] & 0x3F);
                wide[chars] = (wchar_t)c;
            }
            if (at) { at->pszObjId = oid; at->dwValueType = 13; }
            unsigned char *value = put(a, wide, (chars + 1) * sizeof(wchar_t));
            if (at) { at->Value.cbData = (DWORD)(chars * sizeof(wchar_t)); at->Value.pbData = value; }
            free(wide);
            OPENSSL_free(utf8);
        }
    }
}

API BOOL CryptDecodeObject(DWORD enc, const char *type, const unsigned char *pb, DWORD cb, DWORD flags, void *pv, DWORD *pcb)
{
    if ((uintptr_t)type != 7 && (uintptr_t)type != 20) return fail(CRYPT_E_NOT_FOUND);
    const unsigned char *p = pb;
    X509_NAME *name = d2i_X509_NAME(NULL, &p, cb);
    if (!name) return fail(CRYPT_E_ASN1_BADTAG);
    BOOL ok = out_built(pv, pcb, build_name_info, name);
    X509_NAME_free(name);
    return ok;
}

static void put_utf8(char **o, wchar_t c)
{
    if (c < 0x80) { *(*o)++ = (char)c; return; }
    if (c < 0x800) { *(*o)++ = (char)(0xC0 | c >> 6); }
    else if (c < 0x10000) { *(*o)++ = (char)(0xE0 | c >> 12); *(*o)++ = (char)(0x80 | (c >> 6 & 0x3F)); }
    else { *(*o)++ = (char)(0xF0 | c >> 18); *(*o)++ = (char)(0x80 | (c >> 12 & 0x3F)); *(*o)++ = (char)(0x80 | (c >> 6 & 0x3F)); }
    *(*o)++ = (char)(0x80 | (c & 0x3F));
}

/* "CN=Name, O=\"Org, Ltd\"; C=RU": RDNs split on ',' or ';' outside quotes, in the order given. */
API BOOL CertStrToNameW(DWORD enc, const wchar_t *x500, DWORD type, void *reserved, unsigned char *pb, DWORD *pcb, const wchar_t **error)
{
    X509_NAME *name = X509_NAME_new();
    char *text = calloc(wcslen(x500) * 4 + 2, 1), *o = text;
    for (const wchar_t *w = x500; *w; w++) put_utf8(&o, *w);
    BOOL ok = 1;
    for (char *s = text; ok && *s;) {
        char key[64], value[1024];
        size_t kl = 0, vl = 0;
        int quoted = 0;
        while (*s == ' ' || *s == ',' || *s == ';') s++;
        if (!*s) break;
        while (*s && *s != '=' && kl < sizeof key - 1) key[kl++] = *s++;
        while (kl && key[kl - 1] == ' ') kl--;
        key[kl] = 0;
        if (*s == '=') s++;
        while (*s == ' ') s++;
        for (; *s && (quoted || (*s != ',' && *s != ';')) && vl < sizeof value - 1; s++) {
            if (*s == '"') { if (quoted && s[1] == '"') value[vl++] = *++s; else quoted = !quoted; }
            else value[vl++] = *s;
        }
        while (vl && value[vl - 1] == ' ') vl--;
        value[vl] = 0;
        const char *field = !strcmp(key, "E") ? "emailAddress" : !strcmp(key, "S") ? "ST" : !strncmp(key, "OID.", 4) ? key + 4 : key;
        ok = X509_NAME_add_entry_by_txt(name, field, MBSTRING_UTF8, (unsigned char *)value, -1, -1, 0);
    }
    unsigned char *der = NULL;
    int len = ok ? i2d_X509_NAME(name, &der) : -1;
    ok = len > 0 ? out_bytes(pb, pcb, der, len) : fail(E_INVALIDARG);
    OPENSSL_free(der);
    X509_NAME_free(name);
    free(text);
    if (error) *error = NULL;
    return ok;
}

typedef struct { DWORD cbSize; const char *pszOID; const wchar_t *pwszName; DWORD dwGroupId, Algid; BLOB ExtraInfo; const wchar_t *pwszCNGAlgid, *pwszCNGExtraAlgid; } OID_INFO;
typedef struct oid_entry { struct oid_entry *next; OID_INFO info; char oid[128]; wchar_t name[64]; } oid_entry;

/* Like CryptoAPI's static table: entries live for the whole process; only lookup by OID string is served. */
API const OID_INFO *CryptFindOIDInfo(DWORD keyType, const void *key, DWORD group)
{
    static oid_entry *cache;
    static pthread_mutex_t lock = PTHREAD_MUTEX_INITIALIZER;
    if (keyType != 1) return NULL;
    pthread_mutex_lock(&lock);
    oid_entry *e = cache;
    while (e && strcmp(e->oid, key)) e = e->next;
    int nid = e ? NID_undef : OBJ_txt2nid(key);
    if (e || nid == NID_undef) { pthread_mutex_unlock(&lock); return e ? &e->info : NULL; }
    e = calloc(1, sizeof *e);
    snprintf(e->oid, sizeof e->oid, "%s", (const char *)key);
    const char *sn = OBJ_nid2sn(nid);
    for (size_t i = 0; sn[i] && i < 63; i++) e->name[i] = (unsigned char)sn[i];
    e->info = (OID_INFO){ sizeof(OID_INFO), e->oid, e->name, group, 0, { 0, NULL }, NULL, NULL };
    e->next = cache;
    cache = e;
    pthread_mutex_unlock(&lock);
    return &e->info;
}

/* ---- CMS messages ---- */

static CMS_ContentInfo *decode(const unsigned char *pb, size_t cb)
{
    const unsigned char *p = pb;
    return d2i_CMS_ContentInfo(NULL, &p, (long)cb);
}

API int CryptGetMessageSignerCount(DWORD enc, const unsigned char *pb, DWORD cb)
{
    CMS_ContentInfo *cms = decode(pb, cb);
    if (!cms) { fail(CRYPT_E_ASN1_BADTAG); return -1; }
    STACK_OF(CMS_SignerInfo) *signers = CMS_get0_SignerInfos(cms);
    int n = signers ? sk_CMS_SignerInfo_num(signers) : 0;
    CMS_ContentInfo_free(cms);
    return n;
}

API MSG *CryptMsgOpenToDecode(DWORD enc, DWORD flags, DWORD type, void *prov, void *recipient, void *stream)
{
    return calloc(1, sizeof(MSG));
}

/* The first final update carries the encoded message; later ones (detached content) are taken and not needed here. */
API BOOL CryptMsgUpdate(MSG *m, const unsigned char *pb, DWORD cb, BOOL final)
{
    if (m->cms) return 1;
    m->buf = realloc(m->buf, m->len + cb);
    memcpy(m->buf + m->len, pb, cb);
    m->len += cb;
    if (final && !(m->cms = decode(m->buf, m->len))) return fail(CRYPT_E_ASN1_BADTAG);
    return 1;
}

API BOOL CryptMsgClose(MSG *m)
{
    if (!m) return 1;
    CMS_ContentInfo_free(m->cms);
    free(m->buf);
    free(m);
    return 1;
}

typedef struct { X509_NAME *issuer; ASN1_INTEGER *serial; ASN1_OCTET_STRING *keyid; } signer_id;

static void build_signer_cert_info(arena *a, void *ctx)
{
    signer_id *id = ctx;
    CERT_INFO *ci = put(a, NULL, sizeof *ci);
    if (id->issuer) name_and_serial(a, FIELD(ci, Issuer), FIELD(ci, SerialNumber), id->issuer, id->serial);
}

static void build_cert_id(arena *a, void *ctx)
{
    signer_id *id = ctx;
    CERT_ID *ci = put(a, NULL, sizeof *ci);
    if (ci) ci->dwIdChoice = id->issuer ? 1 : 2;
    if (id->issuer) name_and_serial(a, FIELD(ci, IssuerSerialNumber.Issuer), FIELD(ci, IssuerSerialNumber.SerialNumber), id->issuer, id->serial);
    else blob(a, FIELD(ci, KeyId), ASN1_STRING_get0_data(id->keyid), ASN1_STRING_length(id->keyid));
}

/* Parameters served: 5 signer count, 7 signer CERT_INFO, 11 certificate count, 12 certificate, 29 encoded message, 38 signer CERT_ID. */
API BOOL CryptMsgGetParam(MSG *m, DWORD type, DWORD index, void *pv, DWORD *pcb)
{
    if (!m || !m->cms) return fail(E_INVALIDARG);
    STACK_OF(CMS_SignerInfo) *signers = CMS_get0_SignerInfos(m->cms);
    DWORD count = signers ? sk_CMS_SignerInfo_num(signers) : 0;
    BOOL ok;
    switch (type) {
    case 5:
        return out_bytes(pv, pcb, &count, sizeof count);
    case 11:
    case 12: {
        STACK_OF(X509) *certs = CMS_get1_certs(m->cms);
        DWORD n = certs ? sk_X509_num(certs) : 0;
        if (type == 11) ok = out_bytes(pv, pcb, &n, sizeof n);
        else if (index >= n) ok = fail(CRYPT_E_INVALID_INDEX);
        else {
            unsigned char *der = NULL;
            int len = i2d_X509(sk_X509_value(certs, index), &der);
            ok = out_bytes(pv, pcb, der, len);
            OPENSSL_free(der);
        }
        sk_X509_pop_free(certs, X509_free);
        return ok;
    }
    case 29: {
        unsigned char *der = NULL;
        int len = i2d_CMS_ContentInfo(m->cms, &der);
        ok = len > 0 ? out_bytes(pv, pcb, der, len) : fail(CRYPT_E_ASN1_BADTAG);
        OPENSSL_free(der);
        return ok;
    }
    case 7:
    case 38: {
        if (index >= count) return fail(CRYPT_E_INVALID_INDEX);
        signer_id id = { 0 };
        CMS_SignerInfo_get0_signer_id(sk_CMS_SignerInfo_value(signers, index), &id.keyid, &id.issuer, &id.serial);
        return out_built(pv, pcb, type == 7 ? build_signer_cert_info : build_cert_id, &id);
    }
    }
    return fail(NTE_BAD_TYPE);
}

/* ---- providers and hashes ---- */

typedef struct { DWORD type; } PROV;
typedef struct { EVP_MD_CTX *ctx; unsigned char md[EVP_MAX_MD_SIZE]; unsigned int len; int done; } HASH;

API BOOL CryptAcquireContextA(PROV **ph, const char *container, const char *provider, DWORD type, DWORD flags)
{
    *ph = calloc(1, sizeof(PROV));
    (*ph)->type = type;
    return 1;
}

API BOOL CryptReleaseContext(PROV *h, DWORD flags) { free(h); return 1; }

/* No key containers here: only verify-only contexts exist. */
API BOOL CryptAcquireCertificatePrivateKey(const CERT_CONTEXT *cert, DWORD flags, void *reserved, PROV **ph, DWORD *keySpec, BOOL *callerFree)
{
    *ph = NULL;
    *callerFree = 0;
    return fail(NTE_BAD_KEYSET);
}

API BOOL CryptDestroyKey(void *key) { return 1; }

API BOOL CryptCreateHash(PROV *prov, DWORD alg, void *key, DWORD flags, HASH **ph)
{
    const char *name = alg == 0x8004 ? "SHA1" : alg == 0x800C ? "SHA256" : alg == 0x800D ? "SHA384" : alg == 0x800E ? "SHA512"
        : alg == 0x8021 ? "md_gost12_256" : alg == 0x8022 ? "md_gost12_512" : alg == 0x801E ? "md_gost94" : NULL;
    EVP_MD *md = name ? EVP_MD_fetch(hash_ctx, name, NULL) : NULL;
    *ph = NULL;
    if (!md) return fail(NTE_BAD_ALGID);
    HASH *h = calloc(1, sizeof *h);
    h->ctx = EVP_MD_CTX_new();
    EVP_DigestInit_ex(h->ctx, md, NULL);
    EVP_MD_free(md);
    *ph = h;
    return 1;
}

API BOOL CryptHashData(HASH *h, const unsigned char *pb, DWORD cb, DWORD flags)
{
    if (h->done) return fail(NTE_BAD_TYPE);
    return EVP_DigestUpdate(h->ctx, pb, cb);
}

/* HP_HASHVAL (2) ends the hash; HP_HASHSIZE (4) gives its length. */
API BOOL CryptGetHashParam(HASH *h, DWORD param, unsigned char *pb, DWORD *pcb, DWORD flags)
{
    DWORD size = EVP_MD_CTX_get_size(h->ctx);
    if (param == 4) return out_bytes(pb, pcb, &size, sizeof size);
    if (param != 2) return fail(NTE_BAD_TYPE);
    if (!h->done) { EVP_DigestFinal_ex(h->ctx, h->md, &h->len); h->done = 1; }
    return out_bytes(pb, pcb, h->md, h->len);
}

API BOOL CryptDestroyHash(HASH *h)
{
    if (h) EVP_MD_CTX_free(h->ctx);
    free(h);
    return 1;
}
