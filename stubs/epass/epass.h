/* Stand-in for the maker's native ePass library (ePassApi3Native): shared declarations of the
 * stand-in chip, its TLV helpers and the error state. Not the maker's code. */
#ifndef EPASS_H
#define EPASS_H
#include <stddef.h>
#include <stdint.h>

#define EXPORT __attribute__((visibility("default")))

/* Result codes of Calrefen.EPass.Types.Result. */
enum { OK = 0, FunctionFailed = 1, NotSupported = 2, NotInitialized = 4, InvalidParameter = 5,
	InvalidReference = 6, FileNotFound = 10, DecodingFailed = 12, EncodingFailed = 13,
	CardErrorAccessDenied = 26, SelectApplicationFailed = 35 };

/* A growing byte buffer. */
typedef struct { uint8_t *d; size_t n; } buf;
void put(buf *b, const void *p, size_t n);
void put_tlv(buf *b, unsigned tag, const void *p, size_t n);
void put_str(buf *b, unsigned tag, const char *s);
/* Value of the first TLV with this tag among the TLVs of p..p+n (one level), or NULL. */
const uint8_t *tlv_find(const uint8_t *p, size_t n, unsigned tag, size_t *len);
/* Reads one TLV at *p; returns its tag and moves *p past it, or returns 0 when malformed. */
unsigned tlv_next(const uint8_t **p, const uint8_t *end, const uint8_t **val, size_t *len);

/* A document on a reader: chip.txt keys and the LDS files encoded from them. */
#define MAXDG 17
typedef struct {
	char dir[1024];
	char *keys[64], *vals[64];
	int nkeys;
	buf dg[2][MAXDG];	/* [application: 0 MRTD, 1 IDL][data group] */
	buf com[2], sod[2];
	int auth;		/* access protocol used: 0 none, 1 BAC, 2 PACE, 3 BAP */
	int app;		/* application opened by the authentication */
	struct { int apdu, ca, ta; } state;	/* what the security protocols left (api2.c) */
} chip;

struct field { const char *name; unsigned tag; };
extern const struct field dg11_fields[], dg12_fields[], idl_fields[];
extern const unsigned dg_tags[2][MAXDG];

const char *key(chip *c, const char *k);
const char *chip_mrz(chip *c, char *mrz);
int chip_open(const char *reader, chip **out);
void chip_free(chip *c);
const char *readers_dir(void);
int antenna_on(const char *reader);
int set_antenna(const char *reader, int on);
struct evp_md_st;
const uint8_t *sod_hashes(const buf *sod, buf *lds, size_t *len, const struct evp_md_st **md);

int fail(int code, const char *fmt, ...);
void log_msg(const char *fmt, ...);
void set_logger(void (*cb)(const char *));
const char *get_last_error(void);
void *block(size_t n);

int convert_image(int from, const uint8_t *src, size_t n, int to, buf *out);

/* The chip's keys. */
enum { ItemExists = 14, BuildCertificateChainFailed = 32, InvalidKeyReference = 33, InvalidCertificate = 34 };
struct evp_pkey_st;
struct x509_st;
struct stack_st_X509;
int read_file(chip *c, const char *name, buf *out);
struct evp_pkey_st *chip_key(chip *c, const char *k);
extern const uint8_t oid_pk_ecdh[11];

/* Signatures with a digest (PKCS#1 v1.5 for RSA keys, ECDSA for EC keys); true when done/valid. */
int sign_data(struct evp_pkey_st *k, const struct evp_md_st *md, const uint8_t *d, size_t n, buf *sig);
int verify_data(struct evp_pkey_st *k, const struct evp_md_st *md, const uint8_t *d, size_t n, const uint8_t *sig, size_t sn);

/* A card verifiable certificate (TR-03110): 7F21 { 7F4E body, 5F37 signature }, RSA keys. */
typedef struct {
	const uint8_t *body, *sig, *n, *e;	/* body: the whole 7F4E object */
	size_t bodyn, sign, nn, en;
	char car[24], chr[24], eff[11], exp[11];	/* dates as YYYY-MM-DD */
	int role, type, bits;		/* CertificateHolderRole, TerminalType, key length */
	const char *hash;
	const struct evp_md_st *md;
} cvcert;
int cv_parse(const uint8_t *d, size_t n, cvcert *cv);
struct evp_pkey_st *cv_key(const cvcert *cv);
int cv_verify(const cvcert *cv, const cvcert *issuer);

/* The certificate store (store.c): X.509 and CV certificates, master lists, revocation lists. API
 * 2's reference is the entry's address, API 3's handle its id. Certificates form trees (issuer
 * above); parent NULL lists the roots. Lists are flat. */
enum { X509_ENTRY = 1, CV_ENTRY = 2, MASTER_LIST = 3, REVOCATION_LIST = 4 };
typedef struct entry {
	int type;
	unsigned long id;	/* unique among the entries ever added */
	buf data, key;		/* DER; the private key of a CV certificate */
	char info[512];		/* master list description */
	struct entry *next, *list;	/* list: the master list holding this certificate */
} entry;
int store_add(int type, const uint8_t *d, size_t n, entry **out);
/* Entries of a type below parent (a certificate or master list; type 0: every entry). */
int store_count(int type, entry *parent);
entry *store_get(int type, entry *parent, int index);
int store_find(entry *e, int type);	/* true when e is an entry of that type (0: a certificate) */
entry *store_entry(unsigned long id);	/* the entry with that id, or NULL */
/* Gives the master list e the data and certificates of another, refused as store_add refuses it. */
int store_replace(entry *e, const uint8_t *d, size_t n);
void store_remove(entry *e);
int store_save(const char *file);
int store_load(const char *file);
/* The trusted CSCAs (X.509 certificates and those of the master lists); free with sk_X509_pop_free. */
struct stack_st_X509 *store_cscas(void);
/* True when a revocation list of the store, signed by the issuer, lists the certificate. */
int store_revoked(struct x509_st *cert, struct x509_st *issuer);
/* Passive authentication of EF.SOD (type 1) or the driving licence's (8) against the CSCAs (NULL:
 * trust not checked) and the store's revocation lists (api2.c); issuer: the CSCA that issued the
 * document signer, or NULL, held by cscas. */
int check_signature(chip *c, int type, struct stack_st_X509 *cscas, int *trust, int *dsSignature, int *fileSignature,
	int *digest, int *dsValidity, int *cscaValidity, struct x509_st **issuer);
/* Terminal authentication (api2.c), whatever the mode: with the CV certificates of the store, or
 * with the hooks when given: chain gets the CVCA and the chain found in the store (depth 0: none)
 * and gives the certificates below the CVCA one after the other; sign signs the challenge (calc:
 * the signature with the store's key, if any). */
typedef struct {
	int (*chain)(void *ctx, const cvcert *cvca, const cvcert *found, int depth, buf *out);
	int (*sign)(void *ctx, const cvcert *terminal, const uint8_t *challenge, size_t n, const buf *calc, buf *sig);
	void *ctx;
} ta_hooks;
int terminal_authentication(void *passport, const ta_hooks *hooks);
/* API 3 (api3.c): a second receiver of log_msg's messages. */
extern void (*log_hook)(const char *);
/* The chip's answer to an APDU outside secure messaging, data and status word, into r (258 bytes);
 * returns its length. */
int chip_apdu(chip *c, const uint8_t *apdu, int size, uint8_t *r);
#endif
