/* Stand-in for the maker's native ePass library (ePassApi3Native): API 3 processors. ePassPerform
 * and its steps (connection, application, authentication, files, APDUs) read the stand-in chip
 * through the legacy entry points and fill the processor's property tree with what they parse
 * from the chip's bytes; the MRZ rules. Not the maker's code. */
#include <ctype.h>
#include <regex.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <time.h>
#include <openssl/cms.h>
#include <openssl/evp.h>
#include <openssl/x509.h>
#include "epass.h"
#include "tree.h"

/* Entry points of api2.c and api3.c that the processor goes through. */
int EPassPerformBac(void *passport, const char *mrz);
int EPassPerformPace(void *passport, const char *secret, int secretType);
int EPassPerformBap(void *passport, const char *mrz, int euIdl);
int EPassGetFile(void *passport, int type, int *size, uint8_t **data, void **handle);
int EPassGetDatagroup(void *passport, int dg, int *size, uint8_t **data, void **handle);
int EPassGetDatagroups(void *passport, int source, int *mask);
int EPassGetImage(int size, const uint8_t *raw, int *count, const uint8_t **data, int *dsize, int *format, int *subtype, const char **timestamp, void **handle);
int EPassConvertImage(int sourceFormat, int size, const uint8_t *data, int targetFormat, int *targetSize, uint8_t **target, void **handle);
int ePassWaitForPassport(const char *filter, int timeout, char *reader, int *size);
int EPassFreePassport(void *passport, int disconnectMode);
int EPassGetATR(void *passport, const char **atr);
int EPassPerformActiveAuthentication(void *passport);
int EPassPerformChipAuthentication(void *passport);
int EPassGetX509CertificateInfo(const uint8_t *d, int n, const char **subject, const char **issuer, const char **country);
int ePassDestroyHandle(void *h);

/* Flags of Calrefen.ePass: ApplicationType, AuthenticationType, KeyType, ProcessorOptionType,
 * PerformOptionType, ConnectionType, MRTDFileFlag; ValidationResult. */
enum { AppMRTD = 2, AppIDL = 4, AppEUDL = 8 };
enum { AuthBAC = 1, AuthBAP = 2, AuthPACE = 4, AuthAA = 16, AuthPA = 32, AuthCA = 256, AuthTA = 512 };
enum { KeyMRZ = 1, KeyCAN = 2, KeyAuto = 255 };
enum { SimpleTree = 1 << 8, NoDisconnect = 1 << 12, ImgConversion = 1 << 20 };
enum { Connect = 1 << 20, Disconnect = 1 << 21 };
enum { Valid = 1, Suspicious = 3 };
#define EF_SOD (1ULL << 44)
#define EF_COM (1ULL << 45)
#define SOD MAXDG		/* f[0] is EF.COM, f[1..16] the groups, f[SOD] EF.SOD */

/* Custom interfaces (CustomInterfaceType) by slot; a processor's own come before the global ones. */
typedef struct { int (*fn)(void *ctx, void *sender, void *data); void *ctx; } custom;
static const uint64_t custom_types[] = { 1, 2, 3, 16, 256, 4096, 8192, 1048576 };
enum { GrabData, GrabValidation, Progress, PaceSelect, CaSelect, TaChain, TaSign, NCUSTOM = 8 };
static custom global_custom[NCUSTOM];

typedef struct {
	char ident[256], reader[256];
	uint64_t options;
	int convert;		/* ImgConversion asked by the perform */
	chip *c;
	int app;		/* ApplicationType selected */
	int ok, failed;		/* AuthenticationType flags succeeded and failed */
	buf f[MAXDG + 1];	/* files read */
	node *set;		/* top-level keys of the results */
	custom custom[NCUSTOM];
	void *self;		/* the handle, the sender of its calls */
} proc;

static void drop_files(proc *p)
{
	for (int i = 0; i <= MAXDG; i++) {
		free(p->f[i].d);
		p->f[i] = (buf) { 0 };
	}
}

static void disconnect(proc *p)
{
	if (p->c)
		EPassFreePassport(p->c, 0);
	p->c = NULL;
}

static void proc_free(void *e)
{
	proc *p = e;
	disconnect(p);
	drop_files(p);
	node_free(p->set);
	free(p);
}

int processor_new(const char *identifier, uint64_t options, node **out)
{
	proc *p = calloc(1, sizeof *p);
	snprintf(p->ident, sizeof p->ident, "%s", identifier);
	p->options = options;
	p->set = list_new();
	*out = map_new();
	(*out)->ext = p;
	(*out)->ext_free = proc_free;
	return OK;
}

static node *section(node *pm, proc *p, const char *name);

static custom *handler(proc *p, int i)
{
	custom *c = p->custom[i].fn ? &p->custom[i] : &global_custom[i];
	return c->fn ? c : NULL;
}

/* Calls the interface, when set, with a handle to the data map; its result, or OK when none is set. */
static int call(proc *p, int i, node *data)
{
	custom *c = handler(p, i);
	void *h = c ? node_handle(data) : NULL;
	int r = c ? c->fn(c->ctx, p->self, h) : OK;
	if (h)
		ePassDestroyHandle(h);
	return r;
}

/* The progress reporter: PerformProgressState (its name, and a percentage of Finished). */
static void progress(proc *p, int state)
{
	static const char *const names[] = { "SearchChip", "BasicAccess", "ReadingCommonFile", "ChipAuthentication",
		"ActiveAuthentication", "PassiveAuthentication", "TerminalAuthentication" };
	char s[32];
	node *d = map_new();
	if (state < 7)
		snprintf(s, sizeof s, "%s", names[state]);
	else
		snprintf(s, sizeof s, state < 23 ? "ReadingDG%02d" : "Finished", state - 6);
	map_set_int(d, "Percent", state * 4);
	map_set_str(d, "State", s);
	map_set_int(d, "StateEnum", state);
	call(p, Progress, d);
	node_free(d);
}

/* The data grabber: each value of the results with its top-level key (Source), key, list index
 * and path. */
static void grab(proc *p, node *v, const char *source, const char *path, const char *name, int index)
{
	char full[256], ix[12];
	if (v && v->type < T_MAP) {
		node *d = map_new();
		map_set_str(d, "Source", source);
		map_set_str(d, "Name", name);
		if (index >= 0)
			map_set_int(d, "Index", index);
		map_set_str(d, "Fullname", path);
		map_set_node(d, "Value", node_ref(v));
		call(p, GrabData, d);
		node_free(d);
	}
	for (int i = 0; v && v->type >= T_MAP && i < v->count; i++) {
		snprintf(ix, sizeof ix, "%d", i);
		snprintf(full, sizeof full, "%s/%s", path, v->keys ? v->keys[i] : ix);
		grab(p, v->items[i], source, full, v->keys ? v->keys[i] : name, v->keys ? -1 : i);
	}
}

/* A select handler gets the protocols (DER object identifiers) and the index Selected (0); the one
 * it leaves selected goes under key in the Session. */
static int select_protocol(node *pm, proc *p, int i, node *list, const char *key)
{
	node *d = map_new(), *sel, *der;
	char oid[64];
	const uint8_t *q;
	ASN1_OBJECT *o = NULL;
	map_set_node(d, "Protocols", list);
	map_set_int(d, "Selected", 0);
	int r = call(p, i, d);
	sel = map_get(d, "Selected");
	list = map_get(d, "Protocols");
	der = !r && sel && sel->type == T_INT && list && list->type == T_LIST ? list_get(list, sel->v.i) : NULL;
	if ((q = der ? (uint8_t *)der->s : NULL) && (o = d2i_ASN1_OBJECT(NULL, &q, der->n))) {
		OBJ_obj2txt(oid, sizeof oid, o, 1);
		map_set_str(section(pm, p, "Session"), key, oid);
	} else
		r = fail(FunctionFailed, "%s: the protocol select handler failed", key);
	ASN1_OBJECT_free(o);
	node_free(d);
	return r;
}
/* A result under a top-level key of the processor map: dropped when the next reading starts, so
 * that only what the chip gives is set. */
static node *result(node *pm, proc *p, const char *k, node *v)
{
	if (!map_get(pm, k))
		list_add_str(p->set, k);
	return map_set_node(pm, k, v);
}

static node *section(node *pm, proc *p, const char *name)
{
	node *s = map_get(pm, name);
	return s && s->type == T_MAP ? s : result(pm, p, name, map_new());
}

static void reset(node *pm, proc *p)
{
	for (int i = 0; i < p->set->count; i++)
		map_remove(pm, p->set->items[i]->s);
	node_free(p->set);
	p->set = list_new();
	drop_files(p);
	p->app = p->ok = p->failed = 0;
}

static node *str(const void *v, size_t n)
{
	node *s = val_blob(v, n);
	s->type = T_STRING;
	return s;
}

static node *text(node *m, const char *k, const void *v, size_t n)
{
	return map_set_node(m, k, str(v, n));
}

/* A date YYYYMMDD, or YYMMDD with the century given, as YYYY-MM-DD under key + "Iso". */
static void iso(node *m, const char *k, const char *d, const char *century)
{
	char ik[64], s[16];
	snprintf(ik, sizeof ik, "%sIso", k);
	if (century)
		snprintf(s, sizeof s, "%.2s%.2s-%.2s-%.2s", century, d, d + 2, d + 4);
	else
		snprintf(s, sizeof s, "%.4s-%.2s-%.2s", d, d + 4, d + 6);
	map_set_str(m, ik, s);
}

/* Connection */

static int connect(node *pm, proc *p)
{
	int size = sizeof p->reader, r;
	const char *atr;
	long n;
	disconnect(p);
	progress(p, 0);
	if ((r = ePassWaitForPassport(p->ident, setting_num(pm, "WaitForChipTimeout", 0), p->reader, &size)) || (r = chip_open(p->reader, &p->c)))
		return r;
	result(pm, p, "Readername", val_str(p->reader));
	uint8_t *bytes = !EPassGetATR(p->c, &atr) ? OPENSSL_hexstr2buf(atr, &n) : NULL;
	if (bytes)
		result(pm, p, "ATR", val_blob(bytes, n));
	OPENSSL_free(bytes);
	map_set_str(section(pm, p, "Session"), "ReaderConnected", p->reader);
	return OK;
}

/* The passport application, or the driving licence application (ISO or EU) the chip has. */
static int select_app(node *pm, proc *p, uint64_t apps)
{
	const char *eu;
	if (!p->c)
		return fail(InvalidReference, "no document connected");
	eu = key(p->c, "IDL.EU");
	p->app = apps & AppMRTD ? AppMRTD : !key(p->c, "IDL.Key") ? 0 : apps & (eu && atoi(eu) ? AppEUDL : AppIDL);
	p->c->auth = 0;
	if (!p->app)
		return fail(SelectApplicationFailed, "the document has no application 0x%llx", (unsigned long long)apps);
	map_set_int(section(pm, p, "Session"), "AppSelected", p->app);
	return OK;
}

/* The outcome of an authentication in the session. */
static void auth_result(node *pm, proc *p, const char *name, int flag, int ok)
{
	node *s = section(pm, p, "Session");
	*(ok ? &p->ok : &p->failed) |= flag;
	map_set_str(s, name, ok ? "Succeeded" : "Failed");
	map_set_int(s, "AuthSucceeded", p->ok);
	map_set_int(s, "AuthFailed", p->failed);
}

/* Chip authentication with the protocol the CA select handler picks among those of DG14. */
static int chip_auth(node *pm, proc *p)
{
	static const uint8_t id_ca[] = { 0x04, 0x00, 0x7F, 0x00, 0x07, 0x02, 0x02, 0x03 };
	const buf *g = &p->c->dg[p->c->app][14];
	const uint8_t *v, *q, *end, *e, *o;
	size_t n, en, on;
	node *list = list_new();
	if ((v = tlv_find(g->d, g->n, dg_tags[0][14], &n)) && (v = tlv_find(v, n, 0x31, &n)))
		for (q = v, end = v + n; tlv_next(&q, end, &e, &en) == 0x30;)
			if ((o = tlv_find(e, en, 0x06, &on)) && on > sizeof id_ca && !memcmp(o, id_ca, sizeof id_ca))
				list_add_blob(list, o - 2, on + 2);
	int r = list->count ? select_protocol(pm, p, CaSelect, list, "CAProtocol") : (node_free(list), OK);
	return r ? r : EPassPerformChipAuthentication(p->c);
}

/* The TA certificate chain handler gets the CVCA the chip trusts and the chain of the store, and
 * fills CertificateChain. */
static int ta_chain(void *ctx, const cvcert *cvca, const cvcert *found, int depth, buf *out)
{
	proc *p = ctx;
	node *d = map_new(), *stored = map_set_node(d, "StoredCertificateChain", list_new()), *chain;
	buf cert = { 0 };
	list_add_str(map_set_node(d, "AuthorityReferences", list_new()), cvca->chr);
	for (int i = 0; i < depth; i++, cert.n = 0) {
		put_tlv(&cert, 0x7F21, found[i].body, found[i].sig + found[i].sign - found[i].body);
		list_add_blob(stored, cert.d, cert.n);
	}
	free(cert.d);
	map_set_node(d, "CertificateChain", list_new());
	map_set_int(d, "SelectedAuthorityReference", 0);
	int r = call(p, TaChain, d);
	chain = map_get(d, "CertificateChain");
	for (int i = 0; !r && chain && chain->type == T_LIST && i < chain->count; i++)
		put(out, chain->items[i]->s, chain->items[i]->n);
	node_free(d);
	return r ? fail(FunctionFailed, "terminal authentication: the certificate chain handler failed") : OK;
}

/* The TA sign handler signs the challenge (Signature) for the terminal certificate. */
static int ta_sign(void *ctx, const cvcert *t, const uint8_t *challenge, size_t n, const buf *calc, buf *sig)
{
	uint8_t h[EVP_MAX_MD_SIZE], alg[] = { 0x06, 0x0A, 0x04, 0x00, 0x7F, 0x00, 0x07, 0x02, 0x02, 0x02, 0x01,
		t->md == EVP_sha1() ? 1 : t->md == EVP_sha256() ? 2 : 5 };	/* id-TA-RSA-v1-5-SHA-x */
	unsigned hn;
	node *d = map_new(), *s;
	EVP_Digest(challenge, n, h, &hn, t->md, NULL);
	map_set_blob(d, "HolderReference", t->chr, strlen(t->chr));
	map_set_blob(d, "Challenge", challenge, n);
	map_set_blob(d, "HashedChallenge", h, hn);
	map_set_blob(d, "SignatureAlgorithmIdentifier", alg, sizeof alg);
	if (calc->n)
		map_set_blob(d, "CalculatedSignature", calc->d, calc->n);
	int r = call(ctx, TaSign, d);
	if (!r && (s = map_get(d, "Signature")) && s->type == T_BLOB)
		put(sig, s->s, s->n);
	node_free(d);
	return r ? fail(FunctionFailed, "terminal authentication: the sign handler failed") : OK;
}

/* Terminal authentication (after CA) with the CV certificates of the store, or the handlers. */
static int terminal_auth(node *pm, proc *p)
{
	ta_hooks x = { handler(p, TaChain) ? ta_chain : NULL, handler(p, TaSign) ? ta_sign : NULL, p };
	return terminal_authentication(p->c, &x);
}

static int active_auth(node *pm, proc *p)
{
	return EPassPerformActiveAuthentication(p->c);
}

/* After the access protocol: chip authentication, terminal authentication and active
 * authentication, those allowed that the chip supports; with their progress states. */
static const struct { const char *name; int flag, state; int (*perform)(node *, proc *); } protocols[] = {
	{ "CA", AuthCA, 3, chip_auth }, { "TA", AuthTA, 6, terminal_auth }, { "AA", AuthAA, 4, active_auth } };

/* BAP for the driving licence; PACE (with the CAN, or with the MRZ when the chip has PACE, i.e. a
 * CAN) or BAC for the passport; among the protocols allowed. The key is the one given, else the
 * Key setting. */
static int authenticate(node *pm, proc *p, uint64_t allowed, const char *k, uint64_t type)
{
	static const char *const names[] = { [AuthBAC] = "BAC", [AuthBAP] = "BAP", [AuthPACE] = "PACE" };
	node *ks = setting(pm, "Key");
	int proto, r;
	if (!p->c || !p->app)
		return fail(InvalidReference, "no application selected");
	if (!k || !*k) {
		k = ks && ks->type == T_STRING ? ks->s : NULL;
		type = setting_num(pm, "KeyType", KeyAuto);
	}
	if (!k)
		return fail(InvalidParameter, "no key");
	if (type == KeyAuto)
		type = strlen(k) == 6 && strspn(k, "0123456789") == 6 ? KeyCAN : KeyMRZ;
	proto = p->app != AppMRTD ? AuthBAP : allowed & AuthPACE && (type == KeyCAN || key(p->c, "CAN")) ? AuthPACE : AuthBAC;
	if (!(allowed & proto) || (type == KeyCAN && proto != AuthPACE))
		return fail(NotSupported, "no allowed authentication for this key");
	progress(p, 1);
	if (proto == AuthPACE) {	/* the chip's PACE protocols: id-PACE-ECDH-GM-AES-CBC-CMAC-128, -192, -256 */
		node *list = list_new();
		for (uint8_t i = 2; i <= 4; i++)
			list_add_blob(list, (uint8_t[]) { 0x06, 0x0A, 0x04, 0x00, 0x7F, 0x00, 0x07, 0x02, 0x02, 0x04, 0x02, i }, 12);
		if ((r = select_protocol(pm, p, PaceSelect, list, "PACEProtocol"))) {
			auth_result(pm, p, names[proto], proto, 0);
			return r;
		}
	}
	r = proto == AuthBAP ? EPassPerformBap(p->c, k, p->app == AppEUDL) :
		proto == AuthPACE ? EPassPerformPace(p->c, k, type == KeyCAN) : EPassPerformBac(p->c, k);
	auth_result(pm, p, names[proto], proto, !r);
	if (!r)
		map_set_str(section(pm, p, "Session"), "UsedKey", k);
	for (int i = 0; !r && i < 3; i++) {
		int e = allowed & protocols[i].flag ? (progress(p, protocols[i].state), protocols[i].perform(pm, p)) : NotSupported;
		if (e != NotSupported)
			auth_result(pm, p, protocols[i].name, protocols[i].flag, !e);
	}
	return r;
}

/* MRZ: rules per document type (ID1, ID2, ID3, MRP) and line, set by ePassSetMrzRules. */
static const char *const rule_keys[4][3] = { { "ID1Line1Regex", "ID1Line2Regex", "ID1Line3Regex" },
	{ "ID2Line1Regex", "ID2Line2Regex" }, { "ID3Line1Regex", "ID3Line2Regex" }, { "MRPLine1Regex", "MRPLine2Regex" } };
static regex_t *rules[4][3];

/* Rules as "Key=Value" lines, given as the text or as the path of a file holding it; NULL or
 * empty clears them. */
EXPORT int ePassSetMrzRules(const char *text)
{
	char line[1024], *eq;
	FILE *f = text && *text ? fopen(text, "r") : NULL;
	if (!f && text && *text)
		f = fmemopen((void *)text, strlen(text), "r");
	for (int t = 0; t < 4; t++)
		for (int l = 0; l < 3; l++)
			if (rules[t][l]) {
				regfree(rules[t][l]);
				free(rules[t][l]);
				rules[t][l] = NULL;
			}
	while (f && fgets(line, sizeof line, f)) {
		line[strcspn(line, "\r\n")] = 0;
		if (!(eq = strchr(line, '=')))
			continue;
		*eq = 0;
		for (int t = 0; t < 4; t++)
			for (int l = 0; l < 3; l++)
				if (rule_keys[t][l] && !strcmp(line, rule_keys[t][l])) {
					rules[t][l] = malloc(sizeof(regex_t));
					if (regcomp(rules[t][l], eq + 1, REG_EXTENDED | REG_NOSUB)) {
						free(rules[t][l]);
						rules[t][l] = NULL;
						fclose(f);
						return fail(InvalidParameter, "invalid rule %s", line);
					}
				}
	}
	if (f)
		fclose(f);
	return OK;
}

static int check_digit(const char *s, int n)
{
	static const int w[] = { 7, 3, 1 };
	int sum = 0;
	for (int i = 0; i < n; i++)
		sum += w[i % 3] * (isdigit((unsigned char)s[i]) ? s[i] - '0' : isupper((unsigned char)s[i]) ? s[i] - 'A' + 10 : 0);
	return '0' + sum % 10;
}

/* A field of an MRZ line: key, line, position, length, position of its check digit (0: none). */
struct mrz_field { const char *key; int line, at, len, check; };
static const struct mrz_field td1[] = { { "DocumentTypeCode", 0, 0, 2 }, { "IssuerCountryCode", 0, 2, 3 },
	{ "DocumentNumber", 0, 5, 9, 14 }, { "OptionalData", 0, 15, 15 }, { "BirthDate", 1, 0, 6, 6 }, { "Sex", 1, 7, 1 },
	{ "ExpiryDate", 1, 8, 6, 14 }, { "Nationality", 1, 15, 3 }, { 0 } };
static const struct mrz_field td3[] = { { "DocumentTypeCode", 0, 0, 2 }, { "IssuerCountryCode", 0, 2, 3 },
	{ "DocumentNumber", 1, 0, 9, 9 }, { "Nationality", 1, 10, 3 }, { "BirthDate", 1, 13, 6, 19 }, { "Sex", 1, 20, 1 },
	{ "ExpiryDate", 1, 21, 6, 27 }, { "OptionalData", 1, 28, 14, 42 }, { 0 } };
static const struct mrz_field td2[] = { { "DocumentTypeCode", 0, 0, 2 }, { "IssuerCountryCode", 0, 2, 3 },
	{ "DocumentNumber", 1, 0, 9, 9 }, { "Nationality", 1, 10, 3 }, { "BirthDate", 1, 13, 6, 19 }, { "Sex", 1, 20, 1 },
	{ "ExpiryDate", 1, 21, 6, 27 }, { "OptionalData", 1, 28, 7 }, { 0 } };

/* The value without its filler: '<' at the end dropped, inner runs as one space. */
static void unfill(const char *s, int n, char *out)
{
	int o = 0;
	for (int i = 0; i < n; i++)
		if (s[i] != '<')
			out[o++] = s[i];
		else if (o && out[o - 1] != ' ')
			out[o++] = ' ';
	while (o && out[o - 1] == ' ')
		o--;
	out[o] = 0;
}

/* MRZData from DG1: type by size (ID1 3x30, ID2 2x36, ID3 or, with a 'P', MRP 2x44), the rules
 * of its type, fields with their check digits as read and as calculated, names. Returns whether
 * every check digit holds, or an error. */
static int mrz(node *pm, proc *p, const buf *dg1, int *digits_ok)
{
	static const struct mrz_field *const layouts[] = { td1, td2, td3, td3 };
	static const int composite[] = { 29, 35, 43, 43 };	/* position in the last line */
	char line[3][48], v[48], k[64], c[2] = { 0 }, comp[64] = "";
	size_t n;
	const uint8_t *m = tlv_find(dg1->d, dg1->n, 0x61, &n);
	int type, len, lines, ok = 1;
	if (!m || !(m = tlv_find(m, n, 0x5F1F, &n)))
		return fail(DecodingFailed, "DG1 holds no MRZ");
	type = n == 90 ? 0 : n == 72 ? 1 : n == 88 ? (*m == 'P' ? 3 : 2) : -1;
	if (type < 0)
		return fail(DecodingFailed, "MRZ of %zu characters", n);
	lines = type ? 2 : 3;
	len = n / lines;
	for (int l = 0; l < lines; l++) {
		snprintf(line[l], sizeof line[l], "%.*s", len, m + l * len);
		if (rules[type][l] && regexec(rules[type][l], line[l], 0, NULL, 0))
			return fail(DecodingFailed, "MRZ line %d does not satisfy the rule %s", l + 1, rule_keys[type][l]);
	}
	node *d = section(pm, p, "MRZData");
	map_set_int(d, "IDFormat", type < 3 ? type + 1 : 3);
	text(d, "Mrz", m, n);
	for (int l = 0; l < lines; l++) {
		sprintf(k, "MrzLine%d", l + 1);
		map_set_str(d, k, line[l]);
	}
	for (const struct mrz_field *f = layouts[type]; f->key; f++) {
		unfill(line[f->line] + f->at, f->len, v);
		if (*v)
			map_set_str(d, f->key, v);
		if (f->check) {
			sprintf(k, "%sChecksum", f->key);
			*c = line[f->line][f->check];
			map_set_str(d, k, c);
			strcat(k, "Calculated");
			*c = check_digit(line[f->line] + f->at, f->len);
			map_set_str(d, k, c);
			ok &= *c == line[f->line][f->check];
		}
	}
	/* the composite covers TD1 line 1 [5,30), line 2 [0,7) [8,15) [18,29); TD2/TD3 line 2 [0,10)
	 * [13,20) [21,end) */
	int cp = composite[type];
	if (!type)
		snprintf(comp, sizeof comp, "%.25s%.7s%.7s%.11s", line[0] + 5, line[1], line[1] + 8, line[1] + 18);
	else
		snprintf(comp, sizeof comp, "%.10s%.7s%.*s", line[1], line[1] + 13, cp - 21, line[1] + 21);
	*c = line[1][cp];
	map_set_str(d, "MrzCompositeChecksum", c);
	*c = check_digit(comp, strlen(comp));
	map_set_str(d, "MrzCompositeChecksumCalculated", c);
	ok &= *c == line[1][cp];
	/* names: primary and secondary identifier, divided by "<<" */
	const char *name = type ? line[0] + 5 : line[2], *sep = strstr(name, "<<");
	char primary[48], secondary[48], full[100];
	unfill(name, sep ? sep - name : (int)strlen(name), primary);
	unfill(sep ? sep + 2 : "", sep ? strlen(sep + 2) : 0, secondary);
	snprintf(full, sizeof full, "%s%s%s", secondary, *secondary ? " " : "", primary);
	map_set_str(d, "PrimaryName", primary);
	map_set_str(d, "SecondaryName", secondary);
	map_set_str(d, "FullName", full);
	/* dates with their century: birth dates not in the future, expiry dates in this century */
	char now[8];
	node *birth = map_get(d, "BirthDate"), *expiry = map_get(d, "ExpiryDate"), *issuer = map_get(d, "IssuerCountryCode");
	time_t t = time(NULL);
	strftime(now, sizeof now, "%y%m%d", gmtime(&t));
	if (birth)
		iso(d, "BirthDate", birth->s, strcmp(birth->s, now) > 0 ? "19" : "20");
	if (expiry)
		iso(d, "ExpiryDate", expiry->s, "20");
	if (issuer)
		result(pm, p, "CountryCode", node_ref(issuer));
	*digits_ok = ok;
	return OK;
}

/* Data group fields (chip.c's tag tables) under the keys given in the same order (NULL: the
 * tables' names), the names list of the A0 template under listkey; dates also as ISO when
 * isodates is set. */
static void fields(node *m, const buf *dg, const struct field *f, const char *const *keys, unsigned listtag, const char *listkey, int isodates)
{
	const uint8_t *p = dg->d, *g, *v, *q, *item;
	size_t n, l, il;
	if (!tlv_next(&p, dg->d + dg->n, &g, &n))
		return;
	for (int i = 0; f[i].name; i++) {
		const char *k = keys ? keys[i] : f[i].name;
		if (k && (v = tlv_find(g, n, f[i].tag, &l))) {
			text(m, k, v, l);
			if (isodates && !strncmp(k, "DateOf", 6) && l == 8)
				iso(m, k, map_get(m, k)->s, NULL);
		}
	}
	if ((q = tlv_find(g, n, 0xA0, &l))) {
		node *list = map_set_node(m, listkey, list_new());
		unsigned t;
		for (v = q + l; (t = tlv_next(&q, v, &item, &il));)
			if (t == listtag)
				list_add_node(list, str(item, il));
	}
}

/* DG11, DG12 and the driving licence's DG1: keys in the order of chip.c's tables. */
static const char *const dg11_keys[] = { "FullName", "PersonalNumber", "BirthDate", "BirthPlace", "PermanentAddress",
	"Telephone", "Profession", "Title", "PersonalSummary", "OtherValidTDnumbers", "CustodyInformation" };
static const char *const dg12_keys[] = { "IssuingAuthority", "DateOfIssue", "Endorsements", "TaxExitRequirements",
	"PersonalizationTime", "PersonalizationDeviceSN" };
static const char *const dl_keys[] = { NULL, "IssuingCountry", "FamilyName", "GivenNames", "DateOfBirth", NULL, NULL,
	NULL, "DateOfIssue", "DateOfExpiry", "IssuingAuthority", NULL, "LicenseNumber", NULL };

/* The first face of a biometric group, converted to the TargetImageFormat setting when asked. */
static void face(node *pm, proc *p, const buf *dg)
{
	const uint8_t *data;
	uint8_t *conv;
	const char *ts;
	void *h, *ch;
	int count = 0, size, format, subtype, csize;
	if (EPassGetImage(dg->n, dg->d, &count, &data, &size, &format, &subtype, &ts, &h) || !count)
		return;
	node *f = section(pm, p, "BiometricFace");
	map_set_int(f, "ImageFormat", format);
	map_set_blob(f, "Image", data, size);
	map_set_int(f, "FaceImageType", subtype);
	if (p->convert && !EPassConvertImage(format, size, data, setting_num(pm, "TargetImageFormat", 2), &csize, &conv, &ch)) {
		map_set_blob(f, "ConvertedImage", conv, csize);
		free(ch);
	}
	free(h);
}

static void time_text(node *m, const char *k, const ASN1_TIME *t)
{
	struct tm tm;
	char s[32];
	ASN1_TIME_to_tm(t, &tm);
	strftime(s, sizeof s, "%Y-%m-%dT%H:%M:%SZ", &tm);
	map_set_str(m, k, s);
}

static void certificate(node *m, X509 *x)
{
	const char *subject, *issuer, *cc;
	uint8_t *der = NULL;
	int n = i2d_X509(x, &der);
	const ASN1_INTEGER *serial = X509_get0_serialNumber(x);
	EPassGetX509CertificateInfo(der, n, &subject, &issuer, &cc);
	map_set_str(m, "Subject", subject);
	map_set_str(m, "Issuer", issuer);
	if (*cc)
		map_set_str(m, "CountryCode", cc);
	map_set_blob(m, "SerialNumber", serial->data, serial->length);
	map_set_str(m, "SignatureAlgorithm", OBJ_nid2ln(X509_get_signature_nid(x)));
	time_text(m, "ValidFrom", X509_get0_notBefore(x));
	time_text(m, "ValidUntil", X509_get0_notAfter(x));
	map_set_blob(m, "Data", der, n);
	OPENSSL_free(der);
}

/* DocumentSecurity from EF.SOD: the data group hashes against the groups read, the signature
 * with the document signer certificate it holds, its CSCA (the CSCertificate setting, else those of
 * the store; none: not checked), and their validity; passive authentication when allowed. Returns
 * the first group whose hash differs (0: none), or -1 when the SOD is not valid. */
static int security(node *pm, proc *p)
{
	const buf *sod = &p->f[SOD];
	buf lds = { 0 };
	const EVP_MD *md = NULL;
	const uint8_t *v, *q, *e, *num, *h, *c;
	size_t n, en, nn, hn, cn;
	uint8_t d[EVP_MAX_MD_SIZE];
	unsigned dn;
	char list[64] = "", oid[64];
	int count = 0, suspicious = 0, sig, trust = 2, dss = 2, fs, digest, dsv = 1, csv;
	node *ds = section(pm, p, "DocumentSecurity"), *hashes = map_set_node(ds, "DatagroupHashes", list_new()), *val;
	v = sod_hashes(sod, &lds, &n, &md);
	for (q = v; v && tlv_next(&q, v + n, &e, &en);) {
		if (!(num = tlv_find(e, en, 0x02, &nn)) || nn != 1 || *num >= MAXDG || !(h = tlv_find(e, en, 0x04, &hn)))
			continue;
		node *item = list_add_node(hashes, map_new());
		map_set_int(item, "Datagroup", *num);
		map_set_blob(item, "HashStored", h, hn);
		sprintf(list + strlen(list), "%s%d", count++ ? "," : "", *num);
		if (p->f[*num].n && md) {
			EVP_Digest(p->f[*num].d, p->f[*num].n, d, &dn, md, NULL);
			map_set_blob(item, "HashComputed", d, dn);
			map_set_int(item, "Match", dn == hn && !memcmp(d, h, dn));
			if (!map_get(item, "Match")->v.i && !suspicious)
				suspicious = *num;
		}
	}
	map_set_int(ds, "Datagroups", count);
	map_set_str(ds, "DatagroupList", list);
	if (md)
		map_set_str(ds, "HashAlgorithm", EVP_MD_get0_name(md));
	if (lds.n)
		map_set_blob(ds, "Content", lds.d, lds.n);
	free(lds.d);

	c = tlv_find(sod->d, sod->n, 0x77, &cn);
	CMS_ContentInfo *cms = c ? d2i_CMS_ContentInfo(NULL, &c, cn) : NULL;
	STACK_OF(X509) *certs = cms ? CMS_get1_certs(cms) : NULL;
	node *given = setting(pm, "CSCertificate");
	const uint8_t *g = given && given->type == T_BLOB ? (uint8_t *)given->s : NULL;
	STACK_OF(X509) *cscas = g ? sk_X509_new_null() : store_cscas();
	X509 *x = certs && sk_X509_num(certs) ? sk_X509_value(certs, 0) : NULL, *csca = NULL;
	X509 *own = g ? d2i_X509(NULL, &g, given->n) : NULL;
	if (own)
		sk_X509_push(cscas, own);
	sig = !check_signature(p->c, p->c->app ? 8 : 1, g || sk_X509_num(cscas) ? cscas : NULL, &trust, &dss, &fs, &digest,
		&dsv, &csv, &csca) && !fs && !digest;
	if (cms && OBJ_obj2txt(oid, sizeof oid, CMS_get0_eContentType(cms), 1) > 0)
		map_set_str(ds, "ContentType", oid);
	if (x)
		certificate(map_set_node(ds, "DSCertificate", map_new()), x);
	if (csca)
		certificate(map_set_node(ds, "CSCertificate", map_new()), csca);
	val = map_set_node(ds, "Validity", map_new());
	map_set_int(val, "FileSignatureCheck", sig);
	map_set_int(val, "DSSignatureCheck", trust == 2 ? 2 : !dss);
	map_set_int(val, "DigestCheckEnum", !suspicious);
	map_set_int(val, "DSPeriodCheckEnum", dsv == 2 ? 2 : !dsv);
	if (csca)
		map_set_int(val, "CSPeriodCheckEnum", csv == 2 ? 2 : !csv);
	map_set_int(val, "ResultEnum", sig && !suspicious && !dsv && (trust == 2 || !(trust || dss)) && (!csca || !csv));
	sk_X509_pop_free(certs, X509_free);
	sk_X509_pop_free(cscas, X509_free);
	CMS_ContentInfo_free(cms);
	if (setting_num(pm, "DoAuthentications", -1) & AuthPA)
		progress(p, 5), auth_result(pm, p, "PA", AuthPA, map_get(val, "ResultEnum")->v.i);
	return sig ? suspicious : -1;
}

/* CommonData and ChipInfo from EF.COM and the groups it lists (mask, bit n for DGn). */
static void common(node *pm, proc *p, int app, int mask)
{
	size_t n, l;
	const uint8_t *com = tlv_find(p->f[0].d, p->f[0].n, 0x60, &n), *v;
	char list[64] = "";
	int count = 0;
	if (!com)
		return;
	node *cd = section(pm, p, "CommonData"), *s = section(pm, p, "Session"), *ci = section(pm, p, "ChipInfo");
	if ((v = tlv_find(com, n, 0x5F01, &l)) && l == 4) {
		char ver[8];
		snprintf(ver, sizeof ver, "%d.%d", atoi((char[]) { v[0], v[1], 0 }), atoi((char[]) { v[2], v[3], 0 }));
		map_set_str(cd, "LDSVersion", ver);
	}
	if ((v = tlv_find(com, n, 0x5F36, &l)) && l == 6) {
		char ver[12];
		snprintf(ver, sizeof ver, "%d.%d.%d", atoi((char[]) { v[0], v[1], 0 }), atoi((char[]) { v[2], v[3], 0 }), atoi((char[]) { v[4], v[5], 0 }));
		map_set_str(cd, "UnicodeVersion", ver);
	}
	for (int dg = 1; dg < MAXDG; dg++)
		if (mask >> dg & 1)
			sprintf(list + strlen(list), "%s%d", count++ ? "," : "", dg);
	map_set_int(cd, "Datagroups", count);
	map_set_str(cd, "DatagroupList", list);
	map_set_int(s, "PresentDatagroups", count);
	map_set_str(s, "PresentDatagroupList", list);
	map_set_int(ci, "AAAvailable", !app && mask >> 15 & 1);
	map_set_int(ci, "EACVersion", !app && mask >> 14 & 1);
	map_set_int(ci, "CAVersion", !app && mask >> 14 & 1);
	map_set_int(ci, "TAVersion", !app && mask >> 14 & 1 && key(p->c, "TA.CVCA"));
}

/* The sections parsed from the files read; mask holds the groups EF.COM lists. */
static int sections(node *pm, proc *p, int app, int mask)
{
	char k[8];
	int digits = 1, suspicious = 0, r = OK;
	node *ef = section(pm, p, "EF"), *v;
	for (int i = 0; i <= MAXDG; i++)
		if (p->f[i].n) {
			snprintf(k, sizeof k, i == 0 ? "COM" : i == SOD ? "SOD" : "DG%02d", i);
			map_set_blob(ef, k, p->f[i].d, p->f[i].n);
		}
	if (p->f[0].n)
		common(pm, p, app, mask);
	if (p->f[SOD].n)
		suspicious = security(pm, p);
	if (!app && p->f[1].n)
		r = mrz(pm, p, &p->f[1], &digits);
	if (p->f[app ? 6 : 2].n)
		face(pm, p, &p->f[app ? 6 : 2]);
	if (!app && p->f[11].n)
		fields(section(pm, p, "PersonalDetails"), &p->f[11], dg11_fields, dg11_keys, 0x5F0F, "OtherNames", 0);
	if (!app && p->f[12].n)
		fields(section(pm, p, "DocumentDetails"), &p->f[12], dg12_fields, dg12_keys, 0x5F1A, "OtherPersons", 0);
	if (app && p->f[1].n) {
		fields(section(pm, p, "DLData"), &p->f[1], idl_fields, dl_keys, 0x87, "Categories", 1);
		if (p->app == AppEUDL)
			fields(section(pm, p, "EUDLTextElements"), &p->f[1], idl_fields, NULL, 0x87, "Categories", 1);
	}
	v = section(pm, p, "Validations");
	map_set_int(v, "ChipPresentEnum", Valid);
	map_set_int(v, "ChipAccessEnum", Valid);
	if (p->f[SOD].n)
		map_set_int(v, "ChipDataAuthenticityEnum", suspicious ? Suspicious : Valid);
	map_set_int(v, "ChipAuthenticityEnum", p->failed & (AuthCA | AuthAA) ? Suspicious : p->ok & (AuthCA | AuthAA) ? Valid : 0);
	if (suspicious > 0)
		map_set_int(v, "SupiciousDG", suspicious);
	if (map_get(pm, "MRZData"))
		map_set_int(v, "CrossCheckMRZEnum", digits ? Valid : Suspicious);
	for (int i = 0; handler(p, GrabValidation) && i < v->count; i++) {	/* the validation grabber: each *Enum */
		static const char *const results[] = { "Unknown", "Valid", "Consistent", "Suspicious" };
		size_t kn = strlen(v->keys[i]);
		char full[64];
		if (kn < 4 || strcmp(v->keys[i] + kn - 4, "Enum"))
			continue;
		node *d = map_new();
		snprintf(full, sizeof full, "Validations/%s", v->keys[i]);
		map_set_str(d, "ValidationType", "Validations");
		map_set_node(d, "Validation", str(v->keys[i], kn - 4));
		map_set_str(d, "Fullname", full);
		map_set_str(d, "Result", results[v->items[i]->v.i & 3]);
		map_set_int(d, "ResultEnum", v->items[i]->v.i);
		call(p, GrabValidation, d);
		node_free(d);
	}
	return r;
}

/* The files asked for (MRTDFileFlag) that the opened application lists in its EF.COM. */
static int read_files(node *pm, proc *p, uint64_t files)
{
	int app, mask = 0, size, r;
	uint8_t *data;
	void *h;
	if (!p->c || !p->c->auth)
		return fail(CardErrorAccessDenied, "files: access denied before authentication");
	app = p->c->app;
	if ((r = EPassGetDatagroups(p->c, app ? 7 : 2, &mask)))
		return r;
	for (int i = 0; i <= MAXDG; i++) {
		if (!(i == 0 ? files & EF_COM : i == SOD ? files & EF_SOD : (mask >> i & 1) && (files >> (i - 1) & 1)))
			continue;
		if (i != SOD)
			progress(p, i ? i + 6 : 2);
		if ((r = i == 0 || i == SOD ? EPassGetFile(p->c, app ? 7 + (i == SOD) : 2 - (i == SOD), &size, &data, &h) :
				EPassGetDatagroup(p->c, i, &size, &data, &h)))
			return r;
		p->f[i].n = 0;
		put(&p->f[i], data, size);
		free(h);
	}
	return sections(pm, p, app, mask);
}

/* SimpleProcessor: the flat keys from the sections, which then go. */
static const char *const flat[][2] = { { "Session/AppSelected" }, { "Session/AuthFailed" }, { "Session/AuthSucceeded" },
	{ "Session/ReaderConnected" }, { "Session/UsedKey" }, { "Session/BAC" }, { "Session/BAP" }, { "Session/PACE" },
	{ "Session/PA" }, { "Session/AA" }, { "Session/CA" }, { "Session/TA" }, { "ChipInfo/AAAvailable" }, { "ChipInfo/EACVersion" },
	{ "ChipInfo/CAVersion" }, { "ChipInfo/TAVersion" }, { "CommonData/LDSVersion" },
	{ "CommonData/Datagroups", "DatagroupsCOM" }, { "DocumentSecurity/Datagroups", "DatagroupsSOD" },
	{ "DocumentSecurity/DSCertificate/Data", "DSCertificate" }, { "DocumentSecurity/DSCertificate/Subject", "DSCertificateInfo" },
	{ "DocumentSecurity/CSCertificate/Subject", "CSCertificateInfo" },
	{ "MRZData/Mrz", "MRZ" },
	{ "BiometricFace/Image", "BiometricFace0ImgData" }, { "BiometricFace/ConvertedImage", "BiometricFace0ImgConverted" },
	{ "BiometricFace/ImageFormat", "BiometricFace0ImgFormat" } };
static const char *const section_names[] = { "Session", "ChipInfo", "CommonData", "DocumentSecurity", "EF", "MRZData",
	"BiometricFace", "PersonalDetails", "DocumentDetails", "DLData", "EUDLTextElements", "Validations" };

static void flatten(node *pm, proc *p)
{
	char k[64];
	node *v, *ef = map_get(pm, "EF"), *ds = map_get(pm, "DocumentSecurity"), *hashes = ds ? map_get(ds, "DatagroupHashes") : NULL;
	for (size_t i = 0; i < sizeof flat / sizeof *flat; i++) {
		const char *path = flat[i][0], *sl;
		for (v = pm; v && v->type == T_MAP && (sl = strchr(path, '/')); path = sl + 1) {
			snprintf(k, sizeof k, "%.*s", (int)(sl - path), path);
			v = map_get(v, k);
		}
		if (v && v->type == T_MAP && (v = map_get(v, path)))
			result(pm, p, flat[i][1] ? flat[i][1] : path, node_ref(v));
	}
	for (int i = 0; ef && i < ef->count; i++) {
		snprintf(k, sizeof k, "EF_%s", ef->keys[i]);
		result(pm, p, k, node_ref(ef->items[i]));
	}
	for (int i = 0; hashes && i < hashes->count; i++) {
		static const char *const what[] = { "HashStored", "HashComputed", "Match" };
		node *item = hashes->items[i];
		for (int w = 0; w < 3; w++)
			if ((v = map_get(item, what[w]))) {
				snprintf(k, sizeof k, "DG%02d_Hash%s", map_get(item, "Datagroup")->v.i, w < 2 ? what[w] + 4 : what[w]);
				result(pm, p, k, node_ref(v));
			}
	}
	for (size_t i = 0; i < sizeof section_names / sizeof *section_names; i++)
		map_remove(pm, section_names[i]);
}

/* Entry points */

static proc *processor(void *h, node **pm)
{
	*pm = h ? node_from_handle(h) : NULL;
	if (!*pm || (*pm)->ext_free != proc_free)
		return NULL;
	((proc *)(*pm)->ext)->self = h;
	return (*pm)->ext;
}

#define PROC node *pm; proc *p = processor(h, &pm); if (!p) return fail(InvalidReference, "invalid processor handle")

/* The results, flat when asked, each to the data grabber; the result in API 3's numbering. */
static int done(node *pm, proc *p, int r)
{
	if (p->options & SimpleTree)
		flatten(pm, p);
	for (int i = 0; handler(p, GrabData) && i < p->set->count; i++)
		grab(p, map_get(pm, p->set->items[i]->s), p->set->items[i]->s, p->set->items[i]->s, p->set->items[i]->s, -1);
	return api3(r);
}

/* Default reads the passport application, MRTD_DL the passport or else the driving licence
 * application, whichever the key opens. */
EXPORT int ePassPerformEx(void *h, uint64_t scenario, uint64_t options, const char *k, uint64_t type)
{
	static const uint64_t apps[] = { AppMRTD, AppIDL | AppEUDL };
	int r, first = OK;
	PROC;
	if (scenario > 1)
		return fail(NotSupported, "scenario %llu not supported", (unsigned long long)scenario);
	reset(pm, p);
	p->convert = !!(options & ImgConversion);
	if ((r = connect(pm, p)))
		return done(pm, p, r);
	for (int i = 0; i <= (int)scenario; i++) {
		if (!(r = select_app(pm, p, apps[i])) && !(r = authenticate(pm, p, setting_num(pm, "DoAuthentications", -1), k, type)))
			break;
		if (!i)
			first = r;
	}
	r = r ? first : read_files(pm, p, setting_num(pm, "ReadFiles", -1));
	if (!(options & NoDisconnect))
		disconnect(p);
	progress(p, 25);
	return done(pm, p, r);
}

EXPORT int ePassPerform(void *h, uint64_t scenario, uint64_t options)
{
	return ePassPerformEx(h, scenario, options, NULL, KeyAuto);
}

EXPORT int ePassConnection(void *h, uint64_t type)
{
	PROC;
	if (type & Disconnect) {
		disconnect(p);
		return OK;
	}
	reset(pm, p);
	p->convert = 0;
	return done(pm, p, connect(pm, p));
}

EXPORT int ePassSelectApp(void *h, uint64_t apps)
{
	PROC;
	return done(pm, p, select_app(pm, p, apps));
}

EXPORT int ePassAuthenticateEx(void *h, uint64_t allowed, const char *k, uint64_t type)
{
	PROC;
	return done(pm, p, authenticate(pm, p, allowed, k, type));
}

EXPORT int ePassAuthenticate(void *h, uint64_t allowed)
{
	return ePassAuthenticateEx(h, allowed, NULL, KeyAuto);
}

EXPORT int ePassReadFiles(void *h, uint64_t files)
{
	PROC;
	return done(pm, p, read_files(pm, p, files));
}

/* An APDU to the connected chip; succeeds when it answers 9000. */
EXPORT int ePassSendAPDU(void *h, const uint8_t *apdu, int size)
{
	uint8_t r[258];
	int n;
	PROC;
	if (!p->c)
		return fail(InvalidReference, "no document connected");
	if (!apdu || size < 0)
		return fail(InvalidParameter, "no APDU");
	n = chip_apdu(p->c, apdu, size, r);
	return r[n - 2] == 0x90 && !r[n - 1] ? OK : fail(20, "the chip answered %02X%02X", r[n - 2], r[n - 1]);
}

/* Sets (fn) or clears (NULL) a custom interface of a processor, or the global one (scope 0). */
EXPORT int ePassSetCustomInterface(void *scope, uint64_t type, int (*fn)(void *, void *, void *), void *ctx)
{
	node *pm;
	proc *p = scope ? processor(scope, &pm) : NULL;
	int i = 0;
	while (i < NCUSTOM && custom_types[i] != type)
		i++;
	if (i == NCUSTOM || (scope && !p))
		return fail(InvalidParameter, "custom interface %llu: unknown type or processor", (unsigned long long)type);
	(p ? p->custom : global_custom)[i] = (custom) { fn, ctx };
	return OK;
}
