/* Stand-in for the maker's native ePass library (ePassApi3Native): the stand-in reader and chip.
 * Readers are the subfolders of $EPASS_READERS; a document lies on a reader when the folder holds
 * chip.txt. Opening it encodes the LDS files (ICAO 9303, ISO 18013-3 for the IDL application). */
#define _GNU_SOURCE
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <stdarg.h>
#include <openssl/cms.h>
#include <openssl/evp.h>
#include <openssl/pem.h>
#include "epass.h"

void put(buf *b, const void *p, size_t n)
{
	b->d = realloc(b->d, b->n + n + 1);
	memcpy(b->d + b->n, p, n);
	b->n += n;
}

void put_tlv(buf *b, unsigned tag, const void *p, size_t n)
{
	uint8_t h[8];
	int i = 0;
	if (tag > 0xFF)
		h[i++] = tag >> 8;
	h[i++] = tag;
	if (n >= 0x100) {
		h[i++] = 0x82; h[i++] = n >> 8;
	} else if (n >= 0x80)
		h[i++] = 0x81;
	h[i++] = n;
	put(b, h, i);
	put(b, p, n);
}

void put_str(buf *b, unsigned tag, const char *s)
{
	if (s)
		put_tlv(b, tag, s, strlen(s));
}

unsigned tlv_next(const uint8_t **p, const uint8_t *end, const uint8_t **val, size_t *len)
{
	const uint8_t *q = *p;
	unsigned tag;
	size_t n = 0;
	if (q >= end)
		return 0;
	tag = *q++;
	if ((tag & 0x1F) == 0x1F)
		do {
			if (q >= end)
				return 0;
			tag = tag << 8 | *q;
		} while (*q++ & 0x80);
	if (q >= end)
		return 0;
	if (*q & 0x80) {
		int k = *q++ & 0x7F;
		if (k > 3 || end - q < k)
			return 0;
		while (k--)
			n = n << 8 | *q++;
	} else
		n = *q++;
	if ((size_t)(end - q) < n)
		return 0;
	*val = q;
	*len = n;
	*p = q + n;
	return tag;
}

const uint8_t *tlv_find(const uint8_t *p, size_t n, unsigned tag, size_t *len)
{
	const uint8_t *end = p + n, *v;
	unsigned t;
	while ((t = tlv_next(&p, end, &v, len)))
		if (t == tag)
			return v;
	return NULL;
}

static void (*logger)(const char *);
void (*log_hook)(const char *);
static char last_error[512];

void set_logger(void (*cb)(const char *))
{
	logger = cb;
}

const char *get_last_error(void)
{
	return last_error;
}

void log_msg(const char *fmt, ...)
{
	char s[512];
	va_list ap;
	va_start(ap, fmt);
	vsnprintf(s, sizeof s, fmt, ap);
	va_end(ap);
	if (logger)
		logger(s);
	if (log_hook)
		log_hook(s);
}

int fail(int code, const char *fmt, ...)
{
	va_list ap;
	va_start(ap, fmt);
	vsnprintf(last_error, sizeof last_error, fmt, ap);
	va_end(ap);
	log_msg("error %d: %s", code, last_error);
	return code;
}

void *block(size_t n)
{
	return calloc(1, n);
}

const char *readers_dir(void)
{
	const char *d = getenv("EPASS_READERS");
	return d ? d : "";
}

/* Readers whose antenna is switched off. */
static char antenna_off[32][256];

int antenna_on(const char *reader)
{
	for (int i = 0; i < 32; i++)
		if (!strcmp(antenna_off[i], reader))
			return 0;
	return 1;
}

int set_antenna(const char *reader, int on)
{
	char path[1024];
	FILE *f;
	snprintf(path, sizeof path, "%s/%s", readers_dir(), reader);
	if (!*reader || !(f = fopen(path, "r")))
		return fail(InvalidParameter, "unknown reader '%s'", reader);
	fclose(f);
	if (antenna_on(reader) == on)
		return fail(FunctionFailed, "antenna of '%s' is already %s", reader, on ? "on" : "off");
	for (int i = 0; i < 32; i++)
		if (on ? !strcmp(antenna_off[i], reader) : !*antenna_off[i]) {
			snprintf(antenna_off[i], sizeof antenna_off[i], "%s", on ? "" : reader);
			return OK;
		}
	return fail(FunctionFailed, "too many readers switched off");
}

const char *key(chip *c, const char *k)
{
	for (int i = 0; i < c->nkeys; i++)
		if (!strcmp(c->keys[i], k))
			return c->vals[i];
	return NULL;
}

int read_file(chip *c, const char *name, buf *out)
{
	char path[2048], tmp[4096];
	size_t n;
	FILE *f;
	snprintf(path, sizeof path, "%s/%s", c->dir, name);
	if (!(f = fopen(path, "rb")))
		return fail(FileNotFound, "cannot read %s", path);
	while ((n = fread(tmp, 1, sizeof tmp, f)) > 0)
		put(out, tmp, n);
	fclose(f);
	return OK;
}

/* Data group tags of the MRTD (ICAO 9303) and IDL (ISO 18013-3) applications. */
const unsigned dg_tags[2][MAXDG] = {
	{ 0, 0x61, 0x75, 0x63, 0x76, 0x65, 0x66, 0x67, 0x68, 0x69, 0x6A, 0x6B, 0x6C, 0x6D, 0x6E, 0x6F, 0x70 },
	{ 0, 0x61, 0x6B, 0x6C, 0x65, 0x67, 0x75, 0x63, 0x76, 0x70, 0x6E, 0x6F, 0x71, 0x72, 0x73, 0x74, 0x77 },
};

/* DG11 and DG12 fields: chip.txt key suffix and tag. */
const struct field dg11_fields[] = { { "FullName", 0x5F0E }, { "PersonalNumber", 0x5F10 },
	{ "DateOfBirth", 0x5F2B }, { "PlaceOfBirth", 0x5F11 }, { "Address", 0x5F42 },
	{ "Telephone", 0x5F12 }, { "Profession", 0x5F13 }, { "Title", 0x5F14 }, { "Summary", 0x5F15 },
	{ "OtherTDNumbers", 0x5F17 }, { "Custody", 0x5F18 }, { 0 } };
const struct field dg12_fields[] = { { "IssuingAuthority", 0x5F19 }, { "DateOfIssue", 0x5F26 },
	{ "Endorsements", 0x5F1B }, { "TaxExit", 0x5F1C }, { "PersonalizationTime", 0x5F55 },
	{ "PersonalizationSerial", 0x5F56 }, { 0 } };
/* Text elements of the driving licence's DG1 (chip.txt "IDL.<name>"; its categories are a list). */
const struct field idl_fields[] = { { "ApprovalNumber", 0x5F01 }, { "IssuingState", 0x5F02 }, { "Surnames", 0x5F03 },
	{ "OtherNames", 0x5F04 }, { "DateOfBirth", 0x5F05 }, { "PlaceOfBirth", 0x5F06 }, { "Nationality", 0x5F07 },
	{ "Gender", 0x5F08 }, { "DateOfIssue", 0x5F0A }, { "DateOfExpiry", 0x5F0B }, { "IssuingAuthority", 0x5F0C },
	{ "AdministrativeNumber", 0x5F0D }, { "DocumentNumber", 0x5F0E }, { "PlaceOfResidence", 0x5F0F }, { 0 } };

/* Fields of a data group from "<prefix>.<name>" keys, the names list (';'-separated) in an
 * A0 template with its count; false when the chip has none of them. */
static int encode_details(chip *c, buf *out, const char *prefix, const struct field *f, const char *list, unsigned listtag)
{
	char k[64], *s, *names;
	buf v = { 0 }, tags = { 0 }, a0 = { 0 };
	for (; f->name; f++) {
		snprintf(k, sizeof k, "%s.%s", prefix, f->name);
		if (key(c, k)) {
			uint8_t t[2] = { f->tag >> 8, f->tag };
			put(&tags, t, 2);
			put_str(&v, f->tag, key(c, k));
		}
	}
	snprintf(k, sizeof k, "%s.%s", prefix, list);
	if (key(c, k)) {
		uint8_t count = 0, t[2] = { listtag >> 8, listtag };
		buf items = { 0 };
		names = strdup(key(c, k));
		for (s = strtok(names, ";"); s; s = strtok(NULL, ";"), count++)
			put_str(&items, listtag, s);
		free(names);
		put_tlv(&a0, 0x02, &count, 1);
		put(&a0, items.d, items.n);
		put_tlv(&v, 0xA0, a0.d, a0.n);
		put(&tags, t, 2);
		free(items.d);
		free(a0.d);
	}
	if (tags.n) {
		buf dg = { 0 };
		put_tlv(&dg, 0x5C, tags.d, tags.n);
		put(&dg, v.d, v.n);
		put(out, dg.d, dg.n);
		free(dg.d);
	}
	free(v.d);
	free(tags.d);
	return out->n > 0;
}

/* A face data group: biometric information template holding an ISO 19794-5 record. */
static int encode_face(chip *c, const char *file, buf *out)
{
	buf img = { 0 }, rec = { 0 }, bit = { 0 }, grp = { 0 };
	uint8_t head[14] = { 'F', 'A', 'C', 0, '0', '1', '0', 0 }, face[20] = { 0 }, info[12] = { 0 };
	uint8_t bht[] = { 0x80, 2, 1, 1, 0x81, 1, 2, 0x87, 2, 1, 1, 0x88, 2, 0, 8 }, one = 1;
	size_t blen, total;
	int r = read_file(c, file, &img);
	if (r)
		return r;
	blen = sizeof face + sizeof info + img.n;
	total = sizeof head + blen;
	for (int i = 0; i < 4; i++) {
		head[8 + i] = total >> (24 - 8 * i);
		face[i] = blen >> (24 - 8 * i);
	}
	head[13] = 1;			/* one face */
	info[0] = 1;			/* full frontal */
	info[1] = img.n > 1 && img.d[0] == 0xFF && img.d[1] == 0xD8 ? 0 : 1;	/* JPEG or JPEG 2000 */
	put(&rec, head, sizeof head);
	put(&rec, face, sizeof face);
	put(&rec, info, sizeof info);
	put(&rec, img.d, img.n);
	put_tlv(&bit, 0xA1, bht, sizeof bht);
	put_tlv(&bit, 0x5F2E, rec.d, rec.n);
	put_tlv(&grp, 0x02, &one, 1);
	put_tlv(&grp, 0x7F60, bit.d, bit.n);
	put_tlv(out, 0x7F61, grp.d, grp.n);
	free(img.d); free(rec.d); free(bit.d); free(grp.d);
	return OK;
}

/* EF.SOD: a CMS SignedData over the LDS security object (hashes of the groups), signed with the
 * document signer key of chip.txt. Forged=DGn stores a wrong hash for that group; Forged=SOD
 * changes the security object after signing. */
static int encode_sod(chip *c, int app, X509 *cert, EVP_PKEY *pkey, buf *out)
{
	static const uint8_t sha256[] = { 0x30, 0x0D, 0x06, 0x09, 0x60, 0x86, 0x48, 0x01, 0x65, 0x03, 0x04, 0x02, 0x01, 0x05, 0x00 };
	buf hashes = { 0 }, lds = { 0 }, body = { 0 };
	uint8_t zero = 0, md[32], *der = NULL;
	const char *forged = key(c, "Forged");
	int r = OK, len;
	for (int i = 1; i < MAXDG; i++) {
		buf e = { 0 };
		uint8_t n = i;
		if (!c->dg[app][i].n)
			continue;
		EVP_Digest(c->dg[app][i].d, c->dg[app][i].n, md, NULL, EVP_sha256(), NULL);
		if (forged && !strncmp(forged, "DG", 2) && atoi(forged + 2) == i)
			md[0] ^= 0xFF;
		put_tlv(&e, 0x02, &n, 1);
		put_tlv(&e, 0x04, md, sizeof md);
		put_tlv(&hashes, 0x30, e.d, e.n);
		free(e.d);
	}
	put_tlv(&body, 0x02, &zero, 1);
	put(&body, sha256, sizeof sha256);
	put_tlv(&body, 0x30, hashes.d, hashes.n);
	put_tlv(&lds, 0x30, body.d, body.n);

	BIO *in = BIO_new_mem_buf(lds.d, lds.n);
	CMS_ContentInfo *cms = CMS_sign(cert, pkey, NULL, in, CMS_BINARY | CMS_PARTIAL | CMS_NOSMIMECAP);
	ASN1_OBJECT *type = OBJ_txt2obj("2.23.136.1.1.1", 1);
	if (!cms || !CMS_set1_eContentType(cms, type) || !CMS_final(cms, in, NULL, CMS_BINARY)
			|| (len = i2d_CMS_ContentInfo(cms, &der)) <= 0)
		r = fail(EncodingFailed, "cannot sign the SOD");
	else {
		uint8_t *p = memmem(der, len, lds.d, lds.n);
		if (p && forged && !strcmp(forged, "SOD"))
			p[lds.n - 1] ^= 0xFF;
		put_tlv(out, 0x77, der, len);
	}
	CMS_ContentInfo_free(cms);
	ASN1_OBJECT_free(type);
	BIO_free(in);
	OPENSSL_free(der);
	free(hashes.d); free(lds.d); free(body.d);
	return r;
}

/* The private key (PEM) in the file that chip.txt names under k, or NULL. */
EVP_PKEY *chip_key(chip *c, const char *k)
{
	buf pem = { 0 };
	EVP_PKEY *pkey = NULL;
	if (key(c, k) && !read_file(c, key(c, k), &pem)) {
		BIO *b = BIO_new_mem_buf(pem.d, pem.n);
		pkey = PEM_read_bio_PrivateKey(b, NULL, NULL, NULL);
		BIO_free(b);
	}
	free(pem.d);
	return pkey;
}

/* Object identifiers (DER) of the DG14 security infos: id-PK-ECDH, id-CA-ECDH-AES-CBC-CMAC-128, id-TA. */
const uint8_t oid_pk_ecdh[11] = { 0x06, 0x09, 0x04, 0x00, 0x7F, 0x00, 0x07, 0x02, 0x02, 0x01, 0x02 };
static const uint8_t oid_ca[12] = { 0x06, 0x0A, 0x04, 0x00, 0x7F, 0x00, 0x07, 0x02, 0x02, 0x03, 0x02, 0x02 },
	oid_ta[10] = { 0x06, 0x08, 0x04, 0x00, 0x7F, 0x00, 0x07, 0x02, 0x02, 0x02 };

/* The public key of the private key that chip.txt names under k, as SubjectPublicKeyInfo. */
static int put_pubkey(chip *c, const char *k, buf *out)
{
	EVP_PKEY *pkey = chip_key(c, k);
	uint8_t *der = NULL;
	int len = pkey ? i2d_PUBKEY(pkey, &der) : 0;
	EVP_PKEY_free(pkey);
	if (len <= 0)
		return fail(DecodingFailed, "cannot read the key %s", k);
	put(out, der, len);
	OPENSSL_free(der);
	return OK;
}

static void wrap(chip *c, int app, int dg, buf *b);

/* DG15 (active authentication) from AA.Key; DG14 (chip authentication key, and terminal
 * authentication when the chip trusts a CVCA) from CA.Key. */
static int encode_keys(chip *c)
{
	buf b = { 0 }, set = { 0 }, info = { 0 };
	uint8_t one = 1;
	int r = OK;
	if (key(c, "AA.Key") && !(r = put_pubkey(c, "AA.Key", &b)))
		wrap(c, 0, 15, &b);
	if (!r && key(c, "CA.Key")) {
		put(&info, oid_pk_ecdh, sizeof oid_pk_ecdh);
		if ((r = put_pubkey(c, "CA.Key", &info))) {
			free(info.d);
			return r;
		}
		put_tlv(&set, 0x30, info.d, info.n);
		info.n = 0;
		put(&info, oid_ca, sizeof oid_ca);
		put_tlv(&info, 0x02, &one, 1);
		put_tlv(&set, 0x30, info.d, info.n);
		if (key(c, "TA.CVCA")) {
			info.n = 0;
			put(&info, oid_ta, sizeof oid_ta);
			put_tlv(&info, 0x02, &one, 1);
			put_tlv(&set, 0x30, info.d, info.n);
		}
		put_tlv(&b, 0x31, set.d, set.n);
		wrap(c, 0, 14, &b);
	}
	free(set.d);
	free(info.d);
	return r;
}

/* The document signer certificate and key that chip.txt names. */
static int load_signer(chip *c, X509 **cert, EVP_PKEY **pkey)
{
	const char *cf = key(c, "DS.Cert");
	buf pem = { 0 };
	BIO *b;
	int r;
	if (!cf || !key(c, "DS.Key"))
		return fail(FileNotFound, "chip.txt names no DS.Cert and DS.Key");
	if (!(r = read_file(c, cf, &pem))) {
		b = BIO_new_mem_buf(pem.d, pem.n);
		*cert = PEM_read_bio_X509(b, NULL, NULL, NULL);
		BIO_free(b);
		*pkey = chip_key(c, "DS.Key");
	}
	free(pem.d);
	return r ? r : *cert && *pkey ? OK : fail(DecodingFailed, "cannot read the document signer certificate or key");
}

/* The hash list of an SOD: the security object inside the SignedData is copied into lds, and the
 * list of (dg, hash) sequences in it is returned with its digest. */
const uint8_t *sod_hashes(const buf *sod, buf *lds, size_t *len, const EVP_MD **md)
{
	size_t n;
	const uint8_t *p = tlv_find(sod->d, sod->n, 0x77, &n), *v = NULL;
	CMS_ContentInfo *cms = p ? d2i_CMS_ContentInfo(NULL, &p, n) : NULL;
	ASN1_OCTET_STRING **content = cms ? CMS_get0_content(cms) : NULL;
	if (content && *content) {
		put(lds, (*content)->data, (*content)->length);
		if ((p = tlv_find(lds->d, lds->n, 0x30, &n))) {
			const uint8_t *q = p, *alg, *end = p + n, *oid;
			size_t an, on;
			tlv_next(&q, end, &v, len);			/* version */
			if (tlv_next(&q, end, &alg, &an) == 0x30 && (oid = tlv_find(alg, an, 0x06, &on)) && on < 62) {
				ASN1_OBJECT *o = NULL;
				uint8_t der[64] = { 0x06, on };
				const uint8_t *dp = der;
				memcpy(der + 2, oid, on);
				d2i_ASN1_OBJECT(&o, &dp, on + 2);
				*md = EVP_get_digestbyobj(o);
				ASN1_OBJECT_free(o);
			}
			if (tlv_next(&q, end, &v, len) != 0x30)
				v = NULL;
		}
	}
	CMS_ContentInfo_free(cms);
	return v;
}

static void encode_com(chip *c, int app)
{
	buf tags = { 0 }, v = { 0 };
	for (int i = 1; i < MAXDG; i++)
		if (c->dg[app][i].n) {
			uint8_t t = dg_tags[app][i];
			put(&tags, &t, 1);
		}
	if (!app) {
		put_str(&v, 0x5F01, "0107");
		put_str(&v, 0x5F36, "040000");
	} else
		put_str(&v, 0x5F01, "0100");
	put_tlv(&v, 0x5C, tags.d, tags.n);
	put_tlv(&c->com[app], 0x60, v.d, v.n);
	free(tags.d);
	free(v.d);
}

/* The MRZ lines joined, or NULL. */
const char *chip_mrz(chip *c, char *mrz)
{
	*mrz = 0;
	for (int i = 1; i <= 3; i++) {
		char k[8];
		sprintf(k, "MRZ%d", i);
		if (key(c, k))
			strncat(mrz, key(c, k), 127 - strlen(mrz));
	}
	return *mrz ? mrz : NULL;
}

/* Wraps the value in b into the group's tag. */
static void wrap(chip *c, int app, int dg, buf *b)
{
	if (b->n)
		put_tlv(&c->dg[app][dg], dg_tags[app][dg], b->d, b->n);
	free(b->d);
	b->d = NULL;
	b->n = 0;
}

int chip_open(const char *reader, chip **out)
{
	char path[1200], line[4096], mrz[128];
	buf b = { 0 };
	FILE *f;
	chip *c;
	int r = OK;
	snprintf(path, sizeof path, "%s/%s/chip.txt", readers_dir(), reader);
	if (!antenna_on(reader) || !(f = fopen(path, "r")))
		return fail(FileNotFound, "no document on reader '%s'", reader);
	c = calloc(1, sizeof *c);
	snprintf(c->dir, sizeof c->dir, "%s/%s", readers_dir(), reader);
	while (fgets(line, sizeof line, f) && c->nkeys < 64) {
		char *eq = strchr(line, '=');
		line[strcspn(line, "\r\n")] = 0;
		if (*line == '#' || !eq)
			continue;
		*eq = 0;
		c->keys[c->nkeys] = strdup(line);
		c->vals[c->nkeys++] = strdup(eq + 1);
	}
	fclose(f);
	if (chip_mrz(c, mrz)) {
		put_str(&b, 0x5F1F, mrz);
		wrap(c, 0, 1, &b);
	}
	if (key(c, "Face") && !(r = encode_face(c, key(c, "Face"), &b)))
		wrap(c, 0, 2, &b);
	if (!r && encode_details(c, &b, "DG11", dg11_fields, "OtherNames", 0x5F0F))
		wrap(c, 0, 11, &b);
	if (!r && encode_details(c, &b, "DG12", dg12_fields, "OtherPersons", 0x5F1A))
		wrap(c, 0, 12, &b);
	if (!r && key(c, "IDL.Key") && encode_details(c, &b, "IDL", idl_fields, "Categories", 0x87))
		wrap(c, 1, 1, &b);
	if (!r && key(c, "IDL.Face") && !(r = encode_face(c, key(c, "IDL.Face"), &b)))
		wrap(c, 1, 6, &b);
	if (!r)
		r = encode_keys(c);
	X509 *cert = NULL;
	EVP_PKEY *pkey = NULL;
	if (!r)
		r = load_signer(c, &cert, &pkey);
	for (int app = 0; app < (key(c, "IDL.Key") ? 2 : 1) && !r; app++) {
		encode_com(c, app);
		r = encode_sod(c, app, cert, pkey, &c->sod[app]);
	}
	X509_free(cert);
	EVP_PKEY_free(pkey);
	if (r) {
		chip_free(c);
		return r;
	}
	log_msg("document on reader '%s' opened", reader);
	*out = c;
	return OK;
}

void chip_free(chip *c)
{
	for (int i = 0; i < c->nkeys; i++) {
		free(c->keys[i]);
		free(c->vals[i]);
	}
	for (int a = 0; a < 2; a++) {
		for (int i = 0; i < MAXDG; i++)
			free(c->dg[a][i].d);
		free(c->com[a].d);
		free(c->sod[a].d);
	}
	free(c);
}
