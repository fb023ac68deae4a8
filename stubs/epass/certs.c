/* Stand-in for the maker's native ePass library (ePassApi3Native): the API 3 certificate store
 * entry points (ePassGetCertHandle, ePassCertStore*) over store.c's store. A handle is a map of the
 * keys parsed from the entry; destroying it deletes the entry. Not the maker's code. */
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <openssl/cms.h>
#include <openssl/x509.h>
#include "epass.h"
#include "tree.h"

/* CertItemType: Any, X509, CV, Masterlist, Revocationlist, by store type. */
static const int64_t codes[] = { 131071, 65537, 65538, 65792, 66048 };

static int store_type(int64_t code)
{
	for (int t = 0; t < 5; t++)
		if (codes[t] == code)
			return t;
	fail(InvalidParameter, "unknown certificate type %lld", (long long)code);
	return -1;
}

/* Country, organization, unit and common name of an X.509 name under prefix + "Country" …. */
static void name_parts(node *m, const char *prefix, const X509_NAME *name)
{
	static const struct { const char *k; int nid; } parts[] = { { "Country", NID_countryName },
		{ "Organization", NID_organizationName }, { "OrganizationUnit", NID_organizationalUnitName }, { "Common", NID_commonName } };
	char k[64], v[256];
	for (int i = 0; i < 4; i++)
		if (X509_NAME_get_text_by_NID((X509_NAME *)name, parts[i].nid, v, sizeof v) >= 0) {
			snprintf(k, sizeof k, "%s%s", prefix, parts[i].k);
			map_set_str(m, k, v);
		}
}

/* OpenSSL's text of a certificate or list as Info. */
static void info(node *m, X509 *x, X509_CRL *crl)
{
	BIO *b = BIO_new(BIO_s_mem());
	BUF_MEM *mem;
	if (x)
		X509_print(b, x);
	else
		X509_CRL_print(b, crl);
	BIO_get_mem_ptr(b, &mem);
	map_set_node(m, "Info", val_blob(mem->data, mem->length))->type = T_STRING;
	BIO_free(b);
}

int EPassSetCVCertificateKey(void *ref, const uint8_t *d, int n);
static void cert_keys(node *m, entry *e);

/* A CV certificate's PrivateKey goes to the store; a master list's Data replaces the list. The
 * map's ext is the entry's id. */
static int cert_set(node *m, const char *key, node *v)
{
	entry *e = store_entry((uintptr_t)m->ext);
	int r = OK;
	if (!strcmp(key, "Data") && v->type == T_BLOB && e && e->type == MASTER_LIST && !(r = store_replace(e, (uint8_t *)v->s, v->n)))
		cert_keys(m, e);
	return r || strcmp(key, "PrivateKey") || v->type != T_BLOB ? api3(r) : EPassSetCVCertificateKey(e, (uint8_t *)v->s, v->n);
}

static void cert_delete(void *id)
{
	entry *e = store_entry((uintptr_t)id);
	if (e)
		store_remove(e);
}

/* The keys the certificate classes read, parsed from the entry's data. */
static void cert_keys(node *m, entry *e)
{
	static const char *const roles[] = { "Terminal", "ForeignDV", "DomesticDV", "CVCA", "Unknown" },
		*const types[] = { "InspectionSystem", "AuthenticationTerminal", "SignatureTerminal", "Unknown" };
	const uint8_t *p = e->data.d;
	char s[256];
	cvcert cv;
	map_set_blob(m, "Data", e->data.d, e->data.n);
	if (e->key.n)
		map_set_blob(m, "PrivateKey", e->key.d, e->key.n);
	if (e->type == X509_ENTRY) {
		X509 *x = d2i_X509(NULL, &p, e->data.n);
		name_parts(m, "Subject", X509_get_subject_name(x));
		name_parts(m, "Issuer", X509_get_issuer_name(x));
		info(m, x, NULL);
		X509_free(x);
	} else if (e->type == REVOCATION_LIST) {
		X509_CRL *crl = d2i_X509_CRL(NULL, &p, e->data.n);
		name_parts(m, "Issuer", X509_CRL_get_issuer(crl));
		info(m, NULL, crl);
		X509_CRL_free(crl);
	} else if (e->type == CV_ENTRY && !cv_parse(e->data.d, e->data.n, &cv)) {
		map_set_str(m, "AuthorityReference", cv.car);
		map_set_str(m, "HolderReference", cv.chr);
		map_set_str(m, "EffectiveDate", cv.eff);
		map_set_str(m, "ExpiryDate", cv.exp);
		map_set_str(m, "HashAlgorithm", cv.hash);
		map_set_str(m, "HolderRole", roles[cv.role]);
		map_set_str(m, "TerminalType", types[cv.type]);
		snprintf(s, sizeof s, "%.2s", cv.chr);
		map_set_str(m, "Country", s);
		snprintf(s, sizeof s, "CV certificate %s by %s, %s, %s, %s, %d bits, valid %s to %s", cv.chr, cv.car,
			roles[cv.role], types[cv.type], cv.hash, cv.bits, cv.eff, cv.exp);
		map_set_str(m, "Info", s);
	} else if (e->type == MASTER_LIST) {
		CMS_ContentInfo *cms = d2i_CMS_ContentInfo(NULL, &p, e->data.n);
		STACK_OF(X509) *certs = CMS_get1_certs(cms);
		CMS_SignerInfo *si = sk_CMS_SignerInfo_value(CMS_get0_SignerInfos(cms), 0);
		int at = si ? CMS_signed_get_attr_by_NID(si, NID_pkcs9_signingTime, -1) : -1;
		ASN1_TYPE *t = at >= 0 ? X509_ATTRIBUTE_get0_type(CMS_signed_get_attr(si, at), 0) : NULL;
		struct tm tm;
		for (int i = 0; i < sk_X509_num(certs); i++)
			if (!CMS_SignerInfo_cert_cmp(si, sk_X509_value(certs, i)))
				name_parts(m, "Issuer", X509_get_subject_name(sk_X509_value(certs, i)));
		if (t && (t->type == V_ASN1_UTCTIME || t->type == V_ASN1_GENERALIZEDTIME) && ASN1_TIME_to_tm(t->value.utctime, &tm)) {
			strftime(s, sizeof s, "%Y-%m-%dT%H:%M:%SZ", &tm);
			map_set_str(m, "SigningTime", s);
		}
		sk_X509_pop_free(certs, X509_free);
		CMS_ContentInfo_free(cms);
		map_set_str(m, "Info", e->info);
	}
	node *country = map_get(m, e->type == X509_ENTRY ? "SubjectCountry" : "IssuerCountry");
	if (country)
		map_set_node(m, "Country", node_ref(country));
}

static void *cert_handle(entry *e)
{
	node *m = map_new();
	cert_keys(m, e);
	m->ext = (void *)(uintptr_t)e->id;
	m->ext_set = cert_set;
	m->ext_free = cert_delete;
	void *h = node_handle(m);
	node_free(m);
	return h;
}

/* The entry behind a certificate handle, or NULL. */
static entry *cert_entry(void *h)
{
	node *m = h ? node_from_handle(h) : NULL;
	return m && m->ext_free == cert_delete ? store_entry((uintptr_t)m->ext) : NULL;
}

EXPORT int ePassGetCertHandle(int64_t code, const uint8_t *d, int n, void **out)
{
	int t = store_type(code), r;
	entry *e;
	if (t <= 0)
		return fail(InvalidParameter, "certificate type %lld: add one type", (long long)code);
	if ((r = store_add(t, d, n > 0 ? n : 0, &e)))
		return api3(r);
	*out = cert_handle(e);
	return OK;
}

EXPORT int ePassCertStoreCount(int64_t code, int *count)
{
	int t = store_type(code);
	if (t < 0)
		return InvalidParameter;
	*count = store_count(t, NULL);
	return OK;
}

EXPORT int ePassCertStoreGetHandle(int64_t code, int index, void **out)
{
	int t = store_type(code);
	entry *e = t < 0 ? NULL : store_get(t, NULL, index);
	if (!e)
		return t < 0 ? InvalidParameter : fail(InvalidParameter, "no entry %d", index);
	*out = cert_handle(e);
	return OK;
}

/* The entry's type and its children: the certificates it issued, or those of a master list. */
EXPORT int ePassCertStoreGetInfo(void *h, int64_t *code, int *children)
{
	entry *e = cert_entry(h);
	if (!e)
		return fail(InvalidReference, "not an entry of the certificate store");
	*code = codes[e->type];
	*children = e->type == REVOCATION_LIST ? 0 : store_count(e->type == CV_ENTRY ? CV_ENTRY : X509_ENTRY, e);
	return OK;
}

EXPORT int ePassCertStoreGetChild(void *h, int index, void **child)
{
	entry *e = cert_entry(h), *c = e && e->type != REVOCATION_LIST ? store_get(e->type == CV_ENTRY ? CV_ENTRY : X509_ENTRY, e, index) : NULL;
	if (!c)
		return fail(e ? InvalidParameter : InvalidReference, "no child %d", index);
	*child = cert_handle(c);
	return OK;
}

/* Removes the entries of a type (Any: all); a master list goes with its certificates. */
EXPORT int ePassCertStoreClear(int64_t code)
{
	int t = store_type(code);
	entry *e;
	if (t < 0)
		return InvalidParameter;
	while ((e = store_get(t, NULL, 0)))
		store_remove(e);
	return OK;
}
