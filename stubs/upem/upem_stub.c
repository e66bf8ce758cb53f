/*
 * STAND-IN for the native upem.dll (the signed-package library that 007's UPEM_Wrapper imports and
 * SMUP_Helper drives for DorroVan's .smup update files). Built with gcc and OpenSSL's libcrypto into
 * libupem.so, which Mono loads for "upem.dll" from the exe's folder. It exports only what the callers
 * reach: contexts, the logger callback, Verify (input and output path, recipient key, root CA, CRL flag);
 * plus GetShortPathName and lstrlenA, which SMUP_Helper and the UPEM marshaler import
 * from kernel32 (Mono finds "kernel32.dll" functions here once this library is loaded; for "KERNEL32"
 * it loads the copy of this library that the build names libKERNEL32.so).
 *
 * The package format of this stand-in (not the product's): a .smup is a DER CMS SignedData with the
 * content attached (the .xmup), signed by a certificate that chains to the root certificate given with
 * libupem_verify_set_root_ca (PEM text; the intermediate certificates travel in the package). The
 * content may itself be a DER CMS EnvelopedData for the recipient key (PEM text). Verify checks the
 * signature and the chain (and, with the CRL flag, the CRLs the package carries) and writes the
 * content to the output path; any failure returns non-zero and writes nothing. Make one with
 *     openssl cms -sign -binary -nodetach -outform DER -in plant.xmup -signer signer.pem -inkey signer.key -out plant.smup
 */
#include <stdlib.h>
#include <string.h>
#include <stdio.h>
#include <stdint.h>
#include <stdarg.h>
#include <unistd.h>
#include <pthread.h>
#include <openssl/bio.h>
#include <openssl/cms.h>
#include <openssl/err.h>
#include <openssl/pem.h>
#include <openssl/x509.h>

#define API __attribute__((visibility("default")))
#define MAX_CTX 64

enum { LOG_ERROR = 0, LOG_WARNING = 1, LOG_INFO = 2 };
typedef void (*log_cb_t)(int level, const char *text);

typedef struct {
    int used;
    log_cb_t log;
    char *in, *out;
    EVP_PKEY *key;
    STACK_OF(X509) *roots;
    int crl;
} upem_ctx;

static upem_ctx g_ctx[MAX_CTX];
static pthread_mutex_t g_lock = PTHREAD_MUTEX_INITIALIZER;

static upem_ctx *get(uint32_t id)
{
    return (id >= 1 && id <= MAX_CTX && g_ctx[id - 1].used) ? &g_ctx[id - 1] : NULL;
}

static void say(upem_ctx *c, int level, const char *fmt, ...)
{
    char text[1024];
    va_list ap;
    if (!c->log) return;
    va_start(ap, fmt);
    vsnprintf(text, sizeof text, fmt, ap);
    va_end(ap);
    c->log(level, text);
}

/* OpenSSL's own reasons, one log line each. */
static void say_ssl(upem_ctx *c)
{
    unsigned long e;
    char text[256];
    while ((e = ERR_get_error()) != 0) {
        ERR_error_string_n(e, text, sizeof text);
        say(c, LOG_ERROR, "%s", text);
    }
}

static int set_text(char **field, const char *value)
{
    free(*field);
    *field = value ? strdup(value) : NULL;
    return value ? 0 : -2;
}

API uint32_t libupem_ctx_alloc(void)
{
    uint32_t id = 0;
    pthread_mutex_lock(&g_lock);
    for (int i = 0; i < MAX_CTX && !id; i++) {
        if (!g_ctx[i].used) {
            memset(&g_ctx[i], 0, sizeof g_ctx[i]);
            g_ctx[i].used = 1;
            id = (uint32_t)i + 1;
        }
    }
    pthread_mutex_unlock(&g_lock);
    return id;
}

API void libupem_ctx_free(uint32_t id)
{
    upem_ctx *c = get(id);
    if (!c) return;
    free(c->in);
    free(c->out);
    EVP_PKEY_free(c->key);
    sk_X509_pop_free(c->roots, X509_free);
    pthread_mutex_lock(&g_lock);
    memset(c, 0, sizeof *c);
    pthread_mutex_unlock(&g_lock);
}

API int libupem_logger_set_preformatted(uint32_t id, log_cb_t cb)
{
    upem_ctx *c = get(id);
    if (!c) return -1;
    c->log = cb;
    return 0;
}

API int libupem_verify_set_input_path(uint32_t id, const char *path)
{
    upem_ctx *c = get(id);
    return c ? set_text(&c->in, path) : -1;
}

API int libupem_verify_set_output_path(uint32_t id, const char *path)
{
    upem_ctx *c = get(id);
    return c ? set_text(&c->out, path) : -1;
}

API int libupem_verify_set_recipient_key(uint32_t id, const char *pem)
{
    upem_ctx *c = get(id);
    BIO *b;
    if (!c) return -1;
    b = BIO_new_mem_buf(pem ? pem : "", -1);
    EVP_PKEY_free(c->key);
    c->key = PEM_read_bio_PrivateKey(b, NULL, NULL, NULL);
    BIO_free(b);
    if (!c->key) {
        say(c, LOG_ERROR, "recipient key: not a PEM private key");
        say_ssl(c);
        return -2;
    }
    return 0;
}

API int libupem_verify_set_root_ca(uint32_t id, const char *pem)
{
    upem_ctx *c = get(id);
    BIO *b;
    X509 *x;
    if (!c) return -1;
    sk_X509_pop_free(c->roots, X509_free);
    c->roots = sk_X509_new_null();
    b = BIO_new_mem_buf(pem ? pem : "", -1);
    while ((x = PEM_read_bio_X509(b, NULL, NULL, NULL)) != NULL)
        sk_X509_push(c->roots, x);
    BIO_free(b);
    ERR_clear_error();
    if (sk_X509_num(c->roots) == 0) {
        say(c, LOG_ERROR, "root CA: no PEM certificate");
        return -2;
    }
    return 0;
}

API int libupem_verify_set_crl_validation(uint32_t id, int on)
{
    upem_ctx *c = get(id);
    if (!c) return -1;
    c->crl = on != 0;
    return 0;
}

static CMS_ContentInfo *read_package(upem_ctx *c)
{
    CMS_ContentInfo *cms = NULL;
    BIO *in = c->in ? BIO_new_file(c->in, "rb") : NULL;
    if (in) cms = d2i_CMS_bio(in, NULL);
    BIO_free(in);
    if (!cms || OBJ_obj2nid(CMS_get0_type(cms)) != NID_pkcs7_signed) {
        say(c, LOG_ERROR, "%s: not a signed package", c->in ? c->in : "(no input path)");
        say_ssl(c);
        CMS_ContentInfo_free(cms);
        return NULL;
    }
    return cms;
}

/* An enveloped content is opened with the recipient key; any other content is taken as it is. */
static BIO *open_content(upem_ctx *c, BIO *content)
{
    char *data;
    long len = BIO_get_mem_data(content, &data);
    const unsigned char *p = (const unsigned char *)data;
    CMS_ContentInfo *env = d2i_CMS_ContentInfo(NULL, &p, len);
    BIO *plain;
    ERR_clear_error();
    if (!env || OBJ_obj2nid(CMS_get0_type(env)) != NID_pkcs7_enveloped) {
        CMS_ContentInfo_free(env);
        return content;
    }
    plain = c->key ? BIO_new(BIO_s_mem()) : NULL;
    if (!plain)
        say(c, LOG_ERROR, "the package is encrypted: a recipient key is needed");
    else if (CMS_decrypt(env, c->key, NULL, NULL, plain, CMS_BINARY) == 1)
        say(c, LOG_INFO, "content decrypted with the recipient key");
    else {
        say(c, LOG_ERROR, "the recipient key does not open the package");
        say_ssl(c);
        BIO_free(plain);
        plain = NULL;
    }
    CMS_ContentInfo_free(env);
    BIO_free(content);
    return plain;
}

API int libupem_verify_do(uint32_t id)
{
    upem_ctx *c = get(id);
    CMS_ContentInfo *cms;
    X509_STORE *store;
    BIO *content;
    int rc = -3;
    if (!c) return -1;
    if (!c->roots) {
        say(c, LOG_ERROR, "no root CA set");
        return -2;
    }
    if ((cms = read_package(c)) == NULL) return -3;

    store = X509_STORE_new();
    for (int i = 0; i < sk_X509_num(c->roots); i++)
        X509_STORE_add_cert(store, sk_X509_value(c->roots, i));
    X509_STORE_set_purpose(store, X509_PURPOSE_ANY);
    if (c->crl) {
        STACK_OF(X509_CRL) *crls = CMS_get1_crls(cms);
        X509_STORE_set_flags(store, X509_V_FLAG_CRL_CHECK | X509_V_FLAG_CRL_CHECK_ALL);
        for (int i = 0; i < sk_X509_CRL_num(crls); i++)
            X509_STORE_add_crl(store, sk_X509_CRL_value(crls, i));
        sk_X509_CRL_pop_free(crls, X509_CRL_free);
    }

    content = BIO_new(BIO_s_mem());
    if (CMS_verify(cms, NULL, store, NULL, content, CMS_BINARY) != 1) {
        say(c, LOG_ERROR, "%s: signature check failed", c->in);
        say_ssl(c);
        BIO_free(content);
    } else {
        STACK_OF(X509) *signers = CMS_get0_signers(cms);
        char name[256] = "";
        if (sk_X509_num(signers) > 0)
            X509_NAME_oneline(X509_get_subject_name(sk_X509_value(signers, 0)), name, sizeof name);
        sk_X509_free(signers);
        say(c, LOG_INFO, "signature verified, signer %s", name);
        if ((content = open_content(c, content)) != NULL) {
            char *data;
            long len = BIO_get_mem_data(content, &data);
            FILE *f = c->out ? fopen(c->out, "wb") : NULL;
            if (!c->out)
                rc = 0;
            else if (f && fwrite(data, 1, (size_t)len, f) == (size_t)len && fclose(f) == 0) {
                say(c, LOG_INFO, "%ld bytes written to %s", len, c->out);
                rc = 0;
            } else {
                if (f) fclose(f);
                say(c, LOG_ERROR, "cannot write %s", c->out);
                rc = -4;
            }
            BIO_free(content);
        }
    }
    X509_STORE_free(store);
    CMS_ContentInfo_free(cms);
    return rc;
}

/* kernel32 GetShortPathName: the path itself (no 8.3 names here); 0 when it does not exist. */
API uint32_t GetShortPathName(const char *path, char *shortPath, uint32_t size)
{
    size_t len;
    if (!path || access(path, F_OK) != 0) return 0;
    len = strlen(path);
    if (len + 1 > size) return (uint32_t)len + 1;
    memcpy(shortPath, path, len + 1);
    return (uint32_t)len;
}

/* kernel32 lstrlenA, used by the UPEM marshaler */
API int lstrlenA(const char *s) { return s ? (int)strlen(s) : 0; }
