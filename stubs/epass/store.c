/* Stand-in for the maker's native ePass library (ePassApi3Native): the certificate store (X.509
 * and CV certificates, master lists, revocation lists), card verifiable certificates and the
 * signatures the security protocols use. Not the maker's code. */
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <openssl/cms.h>
#include <openssl/evp.h>
#include <openssl/x509.h>
#include "epass.h"

int sign_data(EVP_PKEY *k, const EVP_MD *md, const uint8_t *d, size_t n, buf *sig)
{
	EVP_MD_CTX *ctx = EVP_MD_CTX_new();
	size_t sn = 0;
	int ok = k && EVP_DigestSignInit(ctx, NULL, md, NULL, k) > 0 && EVP_DigestSign(ctx, NULL, &sn, d, n) > 0;
	if (ok) {
		sig->d = realloc(sig->d, sn);
		ok = EVP_DigestSign(ctx, sig->d, &sn, d, n) > 0;
		sig->n = sn;
	}
	EVP_MD_CTX_free(ctx);
	return ok;
}

int verify_data(EVP_PKEY *k, const EVP_MD *md, const uint8_t *d, size_t n, const uint8_t *sig, size_t sn)
{
	EVP_MD_CTX *ctx = EVP_MD_CTX_new();
	int ok = k && EVP_DigestVerifyInit(ctx, NULL, md, NULL, k) > 0 && EVP_DigestVerify(ctx, sig, sn, d, n) == 1;
	EVP_MD_CTX_free(ctx);
	return ok;
}

/* Six unpacked BCD digits YYMMDD as YYYY-MM-DD. */
static void cv_date(const uint8_t *v, size_t n, char *out)
{
	if (n != 6)
		return;
	for (int i = 0, j = 2; i < 6; i++, j += j == 3 || j == 6 ? 2 : 1)
		out[j] = '0' + v[i] % 10;
	memcpy(out, "20", 2);
	out[4] = out[7] = '-';
}

int cv_parse(const uint8_t *d, size_t n, cvcert *cv)
{
	const uint8_t *p = d, *v, *q, *end, *k, *kend, *oid = NULL;
	size_t len, kn, on = 0;
	unsigned tag;
	memset(cv, 0, sizeof *cv);
	if (tlv_next(&p, d + n, &v, &len) != 0x7F21 || p != d + n)
		return fail(DecodingFailed, "not a CV certificate");
	end = v + len;
	cv->body = v;
	if (tlv_next(&v, end, &q, &len) != 0x7F4E)
		return fail(DecodingFailed, "CV certificate without a body");
	cv->bodyn = v - cv->body;
	if (!(cv->sig = tlv_find(v, end - v, 0x5F37, &cv->sign)))
		return fail(DecodingFailed, "CV certificate without a signature");
	for (end = q + len; (tag = tlv_next(&q, end, &v, &len));)
		if (tag == 0x42 && len < sizeof cv->car)
			memcpy(cv->car, v, len);
		else if (tag == 0x5F20 && len < sizeof cv->chr)
			memcpy(cv->chr, v, len);
		else if (tag == 0x5F25)
			cv_date(v, len, cv->eff);
		else if (tag == 0x5F24)
			cv_date(v, len, cv->exp);
		else if (tag == 0x7F4C && (k = tlv_find(v, len, 0x06, &kn)) && kn) {
			cv->type = k[kn - 1] >= 1 && k[kn - 1] <= 3 ? k[kn - 1] - 1 : 3;
			k = tlv_find(v, len, 0x53, &kn);
			cv->role = k && kn ? k[0] >> 6 : 4;
		} else if (tag == 0x7F49) {
			for (k = v, kend = v + len; (tag = tlv_next(&k, kend, &v, &len));)
				if (tag == 0x06)
					oid = v, on = len;
				else if (tag == 0x81)
					cv->n = v, cv->nn = len;
				else if (tag == 0x82)
					cv->e = v, cv->en = len;
		}
	/* id-TA-RSA-v1-5-SHA-1, -SHA-256, -SHA-512 (0.4.0.127.0.7.2.2.2.1.x) */
	if (oid && on == 10 && !memcmp(oid, "\x04\x00\x7F\x00\x07\x02\x02\x02\x01", 9)) {
		if (oid[9] == 1)
			cv->md = EVP_sha1(), cv->hash = "SHA-1";
		else if (oid[9] == 2)
			cv->md = EVP_sha256(), cv->hash = "SHA-256";
		else if (oid[9] == 5)
			cv->md = EVP_sha512(), cv->hash = "SHA-512";
	}
	if (!*cv->car || !*cv->chr || !*cv->exp || !cv->md || !cv->n || !cv->e)
		return fail(DecodingFailed, "CV certificate without references, dates or an RSA key");
	while (cv->nn > 1 && !cv->n[0])
		cv->n++, cv->nn--;
	cv->bits = 8 * cv->nn;
	return OK;
}

static void put_int(buf *b, const uint8_t *v, size_t n)
{
	buf i = { 0 };
	uint8_t zero = 0;
	if (n && v[0] & 0x80)
		put(&i, &zero, 1);
	put(&i, v, n);
	put_tlv(b, 0x02, i.d, i.n);
	free(i.d);
}

/* The RSA public key of the certificate, through its PKCS#1 encoding. */
EVP_PKEY *cv_key(const cvcert *cv)
{
	buf ints = { 0 }, der = { 0 };
	put_int(&ints, cv->n, cv->nn);
	put_int(&ints, cv->e, cv->en);
	put_tlv(&der, 0x30, ints.d, ints.n);
	const uint8_t *p = der.d;
	EVP_PKEY *k = d2i_PublicKey(EVP_PKEY_RSA, NULL, &p, der.n);
	free(ints.d);
	free(der.d);
	return k;
}

int cv_verify(const cvcert *cv, const cvcert *issuer)
{
	EVP_PKEY *k = cv_key(issuer);
	int ok = !strcmp(cv->car, issuer->chr) && verify_data(k, issuer->md, cv->body, cv->bodyn, cv->sig, cv->sign);
	EVP_PKEY_free(k);
	return ok;
}

static entry *entries;
static unsigned long ids;

static X509 *x509_of(const entry *e)
{
	const uint8_t *p = e->data.d;
	return d2i_X509(NULL, &p, e->data.n);
}

/* The entry that issued e: for X.509 the certificate whose key verifies it, for CV the certificate
 * whose holder reference is its authority reference; NULL for a root. */
static entry *issuer_of(const entry *e)
{
	cvcert a, b;
	X509 *x = e->type == X509_ENTRY ? x509_of(e) : NULL, *y;
	entry *p, *found = NULL;
	if (e->type == CV_ENTRY)
		cv_parse(e->data.d, e->data.n, &a);
	for (p = entries; p && !found; p = p->next) {
		if (p == e || p->type != e->type || p->list)
			continue;
		if (x) {
			y = x509_of(p);
			if (y && X509_check_issued(y, x) == X509_V_OK && X509_verify(x, X509_get0_pubkey(y)) == 1)
				found = p;
			X509_free(y);
		} else if (!cv_parse(p->data.d, p->data.n, &b) && !strcmp(a.car, b.chr) && strcmp(a.car, a.chr))
			found = p;
	}
	X509_free(x);
	return found;
}

/* The CSCA certificates of a master list (CMS SignedData over a CscaMasterList) into sk, when the
 * signature verifies with the signer certificate inside; a description into info. */
static int master_list(const uint8_t *d, size_t n, STACK_OF(X509) *sk, char *info, size_t infon)
{
	const uint8_t *p = d, *v, *q, *end, *start;
	size_t len;
	char type[64] = "";
	int count = 0, r = DecodingFailed;
	CMS_ContentInfo *cms = d2i_CMS_ContentInfo(NULL, &p, n);
	BIO *out = BIO_new(BIO_s_mem());
	BUF_MEM *m;
	if (cms)
		OBJ_obj2txt(type, sizeof type, CMS_get0_eContentType(cms), 1);
	if (!cms || strcmp(type, "2.23.136.1.1.2"))
		r = fail(DecodingFailed, "not a CSCA master list");
	else if (!CMS_verify(cms, NULL, NULL, NULL, out, CMS_NO_SIGNER_CERT_VERIFY | CMS_BINARY))
		r = fail(InvalidCertificate, "the master list signature does not verify");
	else if (BIO_get_mem_ptr(out, &m), (v = tlv_find((uint8_t *)m->data, m->length, 0x30, &len))
			&& (v = tlv_find(v, len, 0x31, &len))) {
		for (q = v, end = v + len, start = q; tlv_next(&q, end, &v, &len) == 0x30; start = q, count++) {
			X509 *x = d2i_X509(NULL, &start, q - start);
			if (!x || !sk)
				X509_free(x);
			else
				sk_X509_push(sk, x);
		}
		STACK_OF(X509) *signers = CMS_get0_signers(cms);
		char subject[256] = "";
		if (signers && sk_X509_num(signers))
			X509_NAME_oneline(X509_get_subject_name(sk_X509_value(signers, 0)), subject, sizeof subject);
		sk_X509_free(signers);
		if (info)
			snprintf(info, infon, "Master list signed by %s: %d CSCA certificates", subject, count);
		r = OK;
	}
	BIO_free(out);
	CMS_ContentInfo_free(cms);
	return r;
}

static int parse(int type, const uint8_t *d, size_t n, char *info, size_t infon)
{
	const uint8_t *p = d;
	cvcert cv;
	if (type == X509_ENTRY) {
		X509 *x = d2i_X509(NULL, &p, n);
		X509_free(x);
		return x && p == d + n ? OK : fail(DecodingFailed, "not an X.509 certificate");
	}
	if (type == REVOCATION_LIST) {
		X509_CRL *crl = d2i_X509_CRL(NULL, &p, n);
		X509_CRL_free(crl);
		return crl && p == d + n ? OK : fail(DecodingFailed, "not a revocation list");
	}
	return type == CV_ENTRY ? cv_parse(d, n, &cv) : master_list(d, n, NULL, info, infon);
}

int store_add(int type, const uint8_t *d, size_t n, entry **out)
{
	entry *e, **tail;
	int r;
	if (!d || !n || type < X509_ENTRY || type > REVOCATION_LIST)
		return fail(InvalidParameter, "no data or an unknown type");
	for (tail = &entries; *tail; tail = &(*tail)->next)
		if ((*tail)->type == type && !(*tail)->list && (*tail)->data.n == n && !memcmp((*tail)->data.d, d, n))
			return fail(ItemExists, "already in the certificate store");
	e = calloc(1, sizeof *e);
	if ((r = parse(type, d, n, e->info, sizeof e->info))) {
		free(e);
		return r;
	}
	e->type = type;
	e->id = ++ids;
	put(&e->data, d, n);
	*tail = e;
	if (out)
		*out = e;
	if (type == MASTER_LIST) {	/* its certificates follow it */
		STACK_OF(X509) *sk = sk_X509_new_null();
		master_list(d, n, sk, NULL, 0);
		for (int i = 0; i < sk_X509_num(sk); i++, tail = &(*tail)->next) {
			uint8_t *der = NULL;
			int dn = i2d_X509(sk_X509_value(sk, i), &der);
			entry *c = (*tail)->next = calloc(1, sizeof *c);
			c->type = X509_ENTRY;
			c->id = ++ids;
			c->list = e;
			put(&c->data, der, dn);
			OPENSSL_free(der);
		}
		sk_X509_pop_free(sk, X509_free);
	}
	log_msg("certificate store: entry of type %d added", type);
	return OK;
}

entry *store_get(int type, entry *parent, int index)
{
	entry *list = parent && parent->type == MASTER_LIST ? parent : NULL;
	for (entry *e = entries; e; e = e->next)
		if ((!type || (e->type == type && e->list == list && (type > CV_ENTRY || list || issuer_of(e) == parent))) && !index--)
			return e;
	return NULL;
}

int store_count(int type, entry *parent)
{
	int n = 0;
	while (store_get(type, parent, n))
		n++;
	return n;
}

int store_find(entry *e, int type)
{
	for (entry *p = entries; p; p = p->next)
		if (p == e)
			return type ? p->type == type : p->type <= CV_ENTRY;
	return 0;
}

entry *store_entry(unsigned long id)
{
	entry *p = entries;
	while (p && p->id != id)
		p = p->next;
	return p;
}

/* Adds the other list, then swaps data and certificates with it and removes it with e's old ones. */
int store_replace(entry *e, const uint8_t *d, size_t n)
{
	entry *x;
	int r = store_add(MASTER_LIST, d, n, &x);
	if (r)
		return r;
	buf old = e->data;
	e->data = x->data;
	x->data = old;
	memcpy(e->info, x->info, sizeof e->info);
	for (entry *p = entries; p; p = p->next)
		if (p->list == e || p->list == x)
			p->list = p->list == e ? x : e;
	store_remove(x);
	return OK;
}

/* Removes e and the certificates of a master list. */
void store_remove(entry *e)
{
	for (entry **p = &entries, *x; (x = *p);)
		if (x == e || x->list == e) {
			*p = x->next;
			free(x->data.d);
			free(x->key.d);
			free(x);
		} else
			p = &x->next;
}

static void put_len(buf *b, size_t n)
{
	uint8_t l[4] = { n >> 24, n >> 16, n >> 8, n };
	put(b, l, 4);
}

/* The file: per entry its type (one byte), the data and the key, each after its length (4 bytes). */
int store_save(const char *file)
{
	buf b = { 0 };
	FILE *f;
	for (entry *e = entries; e; e = e->next) {
		uint8_t t = e->type;
		if (e->list)
			continue;
		put(&b, &t, 1);
		put_len(&b, e->data.n);
		put(&b, e->data.d, e->data.n);
		put_len(&b, e->key.n);
		put(&b, e->key.d, e->key.n);
	}
	if (!file || !(f = fopen(file, "wb"))) {
		free(b.d);
		return fail(FileNotFound, "cannot write %s", file ? file : "");
	}
	fwrite(b.d, 1, b.n, f);
	fclose(f);
	free(b.d);
	return OK;
}

/* Replaces the store with the entries of the file. */
int store_load(const char *file)
{
	char tmp[4096];
	buf b = { 0 };
	size_t n, at = 0, len[2];
	FILE *f;
	int r = OK;
	if (!file || !(f = fopen(file, "rb")))
		return fail(FileNotFound, "cannot read %s", file ? file : "");
	while ((n = fread(tmp, 1, sizeof tmp, f)) > 0)
		put(&b, tmp, n);
	fclose(f);
	while (entries)
		store_remove(entries);
	while (!r && at < b.n) {
		entry *e = NULL;
		int type = b.d[at++];
		for (int i = 0; i < 2; i++) {
			const uint8_t *l = b.d + at;
			if (b.n - at < 4 || (len[i] = (size_t)l[0] << 24 | l[1] << 16 | l[2] << 8 | l[3]) > b.n - at - 4)
				r = fail(DecodingFailed, "%s is not a certificate database", file);
			else if (!i)
				r = store_add(type, b.d + at + 4, len[i], &e);
			else
				put(&e->key, b.d + at + 4, len[i]);
			if (r)
				break;
			at += 4 + len[i];
		}
	}
	free(b.d);
	return r;
}

STACK_OF(X509) *store_cscas(void)
{
	STACK_OF(X509) *sk = sk_X509_new_null();
	for (entry *e = entries; e; e = e->next)
		if (e->type == X509_ENTRY)	/* a master list's certificates are entries of their own */
			sk_X509_push(sk, x509_of(e));
	return sk;
}

int store_revoked(X509 *cert, X509 *issuer)
{
	X509_REVOKED *rev;
	int revoked = 0;
	for (entry *e = entries; e && !revoked; e = e->next) {
		const uint8_t *p = e->data.d;
		X509_CRL *crl = e->type == REVOCATION_LIST ? d2i_X509_CRL(NULL, &p, e->data.n) : NULL;
		revoked = crl && issuer && !X509_NAME_cmp(X509_CRL_get_issuer(crl), X509_get_subject_name(issuer))
			&& X509_CRL_verify(crl, X509_get0_pubkey(issuer)) == 1 && X509_CRL_get0_by_cert(crl, &rev, cert) == 1;
		X509_CRL_free(crl);
	}
	return revoked;
}
