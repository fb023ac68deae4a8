/* Stand-in for the maker's native ePass library (ePassApi3Native): the legacy API 2 entry points
 * (EPass*) over the stand-in readers and chip of chip.c. Not the maker's code. */
#include <ctype.h>
#include <dirent.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <sys/stat.h>
#include <time.h>
#include <openssl/cms.h>
#include <openssl/evp.h>
#include <openssl/rand.h>
#include <openssl/x509.h>
#include "epass.h"

#define CHIP ((chip *)passport)
#define NEED(cond, code, ...) do { if (!(cond)) return fail(code, __VA_ARGS__); } while (0)

static int initialized;
int passive_local, terminal_local;	/* LocalStorage modes of passive and terminal authentication */

EXPORT int EPassFrameworkInit(void (*logging)(const char *), int loggingOptions, int settings)
{
	set_logger(logging);
	initialized = 1;
	log_msg("framework initialized (logging options %d, settings %d)", loggingOptions, settings);
	return OK;
}

EXPORT int EPassFrameworkDestroy(void)
{
	NEED(initialized, NotInitialized, "framework not initialized");
	log_msg("framework destroyed");
	initialized = 0;
	return OK;
}

EXPORT int EPassInitPassiveAuthenticationLocalStorage(void) { passive_local = 1; return OK; }
EXPORT int EPassClearPassiveAuthenticationInterface(void) { passive_local = 0; return OK; }
EXPORT int EPassInitTerminalAuthenticationLocalStorage(void) { terminal_local = 1; return OK; }
EXPORT int EPassClearTerminalAuthenticationInterface(void) { terminal_local = 0; return OK; }

EXPORT void EPassGetErrorString(int code, const char **s)
{
	switch (code) {
	case OK: *s = "Success"; break;
	case NotSupported: *s = "Not supported"; break;
	case NotInitialized: *s = "Not initialized"; break;
	case InvalidParameter: *s = "Invalid parameter"; break;
	case InvalidReference: *s = "Invalid reference"; break;
	case FileNotFound: *s = "File not found"; break;
	case DecodingFailed: *s = "Decoding failed"; break;
	case EncodingFailed: *s = "Encoding failed"; break;
	case CardErrorAccessDenied: *s = "Card error: access denied"; break;
	case SelectApplicationFailed: *s = "Select application failed"; break;
	default: *s = "Function failed"; break;
	}
}

EXPORT void EPassGetLastErrorDescription(const char **s)
{
	*s = get_last_error();
}

EXPORT int EPassFree(void *p)
{
	free(p);
	return OK;
}

/* A block of count string pointers followed by the strings. */
static char **string_list(char names[][256], int count, void **handle)
{
	char **list = *handle = block(count * (sizeof(char *) + 256) + 1);
	for (int i = 0; i < count; i++)
		list[i] = strcpy((char *)(list + count) + 256 * i, names[i]);
	return list;
}

static int cmp(const void *a, const void *b)
{
	return strcmp(a, b);
}

EXPORT int EPassGetPassportReaders(int *count, char ***readers, void **handle)
{
	static char names[64][256];
	char path[1400];
	struct dirent *e;
	struct stat st;
	DIR *d;
	NEED(initialized, NotInitialized, "framework not initialized");
	*count = 0;
	if ((d = opendir(readers_dir()))) {
		while ((e = readdir(d)) && *count < 64) {
			snprintf(path, sizeof path, "%s/%s", readers_dir(), e->d_name);
			if (*e->d_name != '.' && !stat(path, &st) && S_ISDIR(st.st_mode))
				snprintf(names[(*count)++], 256, "%s", e->d_name);
		}
		closedir(d);
	}
	qsort(names, *count, 256, cmp);
	*readers = string_list(names, *count, handle);
	return OK;
}

EXPORT int EPassGetPassports(const char *reader, int shareMode, int useShortFieldIdentifiers, int *count, char ***ids, void **handle)
{
	char names[1][256], path[1400];
	struct stat st;
	NEED(initialized, NotInitialized, "framework not initialized");
	snprintf(path, sizeof path, "%s/%s", readers_dir(), reader);
	NEED(*reader && !stat(path, &st) && S_ISDIR(st.st_mode), InvalidParameter, "unknown reader '%s'", reader);
	strcat(path, "/chip.txt");
	*count = antenna_on(reader) && !stat(path, &st);
	snprintf(names[0], 256, "%s", reader);
	*ids = string_list(names, *count, handle);
	return OK;
}

EXPORT int EPassInitPassport(const char *passportID, int shareMode, int useShortFieldIdentifiers, void **passport)
{
	NEED(initialized, NotInitialized, "framework not initialized");
	return chip_open(passportID, (chip **)passport);
}

EXPORT int EPassFreePassport(void *passport, int disconnectMode)
{
	NEED(passport, InvalidReference, "no passport");
	log_msg("passport released (disconnect mode %d)", disconnectMode);
	chip_free(CHIP);
	return OK;
}

EXPORT int EPassActivateAntenna(const char *reader)
{
	return set_antenna(reader, 1);
}

EXPORT int EPassDeactivateAntenna(const char *reader)
{
	return set_antenna(reader, 0);
}

/* The access key of an MRZ: document number, birth date and expiry date with their check digits,
 * taken from a whole MRZ (TD1 90, TD2 72, TD3 88 characters), from the second line of a TD2 or
 * TD3 MRZ, or used as given. */
static void mrz_key(const char *in, char *out)
{
	char s[128];
	int n = 0;
	for (; in && *in && n < 127; in++)
		if (!isspace((unsigned char)*in))
			s[n++] = toupper((unsigned char)*in);
	s[n] = 0;
	int o = n == 88 || n == 72 ? n / 2 : 0;
	if (n == 90)
		sprintf(out, "%.10s%.7s%.7s", s + 5, s + 30, s + 38);
	else if (o || n == 44 || n == 36)
		sprintf(out, "%.10s%.7s%.7s", s + o, s + o + 13, s + o + 21);
	else
		strcpy(out, s);
}

/* Opens the application when the secret matches the chip's key; any other key is refused. */
static int authenticate(chip *c, int protocol, int app, const char *secret, const char *chipkey)
{
	char given[128], expected[128];
	c->auth = 0;
	NEED(chipkey, NotSupported, "the document has no key for this protocol");
	mrz_key(secret, given);
	mrz_key(chipkey, expected);
	NEED(!strcmp(given, expected), CardErrorAccessDenied, "authentication failed: the key does not match the document");
	c->auth = protocol;
	c->app = app;
	log_msg("authenticated with protocol %d", protocol);
	return OK;
}

EXPORT int EPassPerformBac(void *passport, const char *mrz)
{
	char m[128];
	NEED(passport, InvalidReference, "no passport");
	return authenticate(CHIP, 1, 0, mrz, chip_mrz(CHIP, m));
}

EXPORT int EPassPerformPace(void *passport, const char *secret, int secretType)
{
	char m[128];
	NEED(passport, InvalidReference, "no passport");
	return authenticate(CHIP, 2, 0, secret, secretType == 1 ? key(CHIP, "CAN") : chip_mrz(CHIP, m));
}

EXPORT int EPassPerformBap(void *passport, const char *mrz, int euIdl)
{
	const char *eu;
	NEED(passport, InvalidReference, "no passport");
	eu = key(CHIP, "IDL.EU");
	NEED(!euIdl == !(eu && atoi(eu)), SelectApplicationFailed, "the document has no %s driving licence application", euIdl ? "EU" : "ISO");
	return authenticate(CHIP, 3, 1, mrz, key(CHIP, "IDL.Key"));
}

/* An LDS file of the opened application; reads before authentication are refused. */
static int file(chip *c, int type, const buf **f)
{
	static const int app_of[] = { -1, 0, 0, -1, -1, -1, -1, 1, 1 };
	NEED(type > 0 && type < 9 && app_of[type] >= 0, FileNotFound, "file %d not on the chip", type);
	NEED(c->auth && c->app == app_of[type], CardErrorAccessDenied, "file %d: access denied", type);
	*f = type == 2 || type == 7 ? &c->com[c->app] : &c->sod[c->app];
	NEED((*f)->n, FileNotFound, "file %d not on the chip", type);
	return OK;
}

static int copy_out(const buf *f, int *size, uint8_t **data, void **handle)
{
	*data = *handle = block(f->n);
	memcpy(*data, f->d, f->n);
	*size = f->n;
	return OK;
}

EXPORT int EPassGetFile(void *passport, int type, int *size, uint8_t **data, void **handle)
{
	const buf *f;
	NEED(passport, InvalidReference, "no passport");
	int r = file(CHIP, type, &f);
	return r ? r : copy_out(f, size, data, handle);
}

EXPORT int EPassGetDatagroup(void *passport, int dg, int *size, uint8_t **data, void **handle)
{
	NEED(passport, InvalidReference, "no passport");
	NEED(CHIP->auth, CardErrorAccessDenied, "DG%d: access denied before authentication", dg);
	NEED(dg > 0 && dg < MAXDG && CHIP->dg[CHIP->app][dg].n, FileNotFound, "DG%d not on the chip", dg);
	return copy_out(&CHIP->dg[CHIP->app][dg], size, data, handle);
}

/* Bit i of the mask: data group i is listed in EF.COM, or hashed in the SOD. */
EXPORT int EPassGetDatagroups(void *passport, int source, int *mask)
{
	const buf *f;
	const uint8_t *v, *q;
	size_t n;
	int r, app;
	NEED(passport, InvalidReference, "no passport");
	if ((r = file(CHIP, source, &f)))
		return r;
	app = CHIP->app;
	*mask = 0;
	if (source == 2 || source == 7) {
		NEED((v = tlv_find(f->d, f->n, 0x60, &n)) && (v = tlv_find(v, n, 0x5C, &n)), DecodingFailed, "EF.COM has no tag list");
		for (size_t i = 0; i < n; i++)
			for (int dg = 1; dg < MAXDG; dg++)
				if (dg_tags[app][dg] == v[i])
					*mask |= 1 << dg;
	} else {
		buf lds = { 0 };
		const EVP_MD *md;
		const uint8_t *e, *num;
		size_t en, nn;
		NEED((v = sod_hashes(f, &lds, &n, &md)), DecodingFailed, "EF.SOD has no hash list");
		for (q = v; tlv_next(&q, v + n, &e, &en);)
			if ((num = tlv_find(e, en, 0x02, &nn)) && nn == 1 && *num < 32)
				*mask |= 1 << *num;
		free(lds.d);
	}
	return OK;
}

/* Hash of the group as read, against the one the SOD holds for it. */
EXPORT int EPassCheckDatagroupHash(void *passport, int dg, int *result)
{
	const buf *sod, *g;
	buf lds = { 0 };
	const EVP_MD *md = NULL;
	const uint8_t *v, *q, *e, *num, *h;
	uint8_t digest[EVP_MAX_MD_SIZE];
	unsigned dn;
	size_t n, en, nn, hn;
	int r;
	NEED(passport, InvalidReference, "no passport");
	if ((r = file(CHIP, CHIP->app ? 8 : 1, &sod)))
		return r;
	NEED(dg > 0 && dg < MAXDG && (g = &CHIP->dg[CHIP->app][dg])->n, FileNotFound, "DG%d not on the chip", dg);
	NEED((v = sod_hashes(sod, &lds, &n, &md)) && md, DecodingFailed, "EF.SOD has no hash list");
	*result = 2;
	for (q = v; tlv_next(&q, v + n, &e, &en);)
		if ((num = tlv_find(e, en, 0x02, &nn)) && nn == 1 && *num == dg && (h = tlv_find(e, en, 0x04, &hn))) {
			EVP_Digest(g->d, g->n, digest, &dn, md, NULL);
			*result = hn == dn && !memcmp(h, digest, dn) ? 0 : 1;
		}
	free(lds.d);
	return OK;
}

EXPORT int EPassGetMRZ(int size, const uint8_t *raw, char **mrz, void **handle)
{
	size_t n;
	const uint8_t *v = size > 0 ? tlv_find(raw, size, 0x61, &n) : NULL;
	NEED(v && (v = tlv_find(v, n, 0x5F1F, &n)), DecodingFailed, "DG1 holds no MRZ");
	*mrz = *handle = block(n + 1);
	memcpy(*mrz, v, n);
	return OK;
}

/* The faces of a biometric group: the ISO 19794-5 records of its templates. */
typedef struct {
	int count;
	struct { const uint8_t *d; int n, format, subtype; } img[16];
	uint8_t raw[];
} faces;

static int get_face(faces *f, int i, const uint8_t **data, int *size, int *format, int *subtype, const char **timestamp)
{
	NEED(i >= 0 && i < f->count, InvalidParameter, "no image %d", i);
	*data = f->img[i].d;
	*size = f->img[i].n;
	*format = f->img[i].format;
	*subtype = f->img[i].subtype;
	*timestamp = NULL;
	return OK;
}

static int get_faces(int size, const uint8_t *raw, int *count, const uint8_t **data, int *dsize, int *format, int *subtype, const char **timestamp, void **handle)
{
	faces *f;
	const uint8_t *v, *q, *t, *r;
	size_t n, tn, rn;
	NEED(size > 0 && (v = tlv_find(raw, size, 0x75, &n)) && (v = tlv_find(v, n, 0x7F61, &n)), DecodingFailed, "not a biometric group");
	*handle = f = block(sizeof *f + size);
	memcpy(f->raw, raw, size);
	v = f->raw + (v - raw);
	for (q = v; f->count < 16 && tlv_next(&q, v + n, &t, &tn);) {
		if (!(r = tlv_find(t, tn, 0x5F2E, &rn)) || rn < 46 || memcmp(r, "FAC", 4))
			continue;
		size_t landmarks = r[18] << 8 | r[19], info = 14 + 20 + 8 * landmarks;
		if (rn < info + 12)
			continue;
		f->img[f->count].subtype = r[info];
		f->img[f->count].format = r[info + 1] ? 4 : 3;	/* JPEG 2000 or JPEG */
		f->img[f->count].d = r + info + 12;
		f->img[f->count++].n = rn - info - 12;
	}
	*count = f->count;
	return f->count ? get_face(f, 0, data, dsize, format, subtype, timestamp) : OK;
}

EXPORT int EPassGetImage(int size, const uint8_t *raw, int *count, const uint8_t **data, int *dsize, int *format, int *subtype, const char **timestamp, void **handle)
{
	return get_faces(size, raw, count, data, dsize, format, subtype, timestamp, handle);
}

EXPORT int EPassGetIDLImages(int size, const uint8_t *raw, int *count, const uint8_t **data, int *dsize, int *format, int *subtype, const char **timestamp, void **handle)
{
	return get_faces(size, raw, count, data, dsize, format, subtype, timestamp, handle);
}

EXPORT int EPassGetAdditionalImage(void *handle, int i, const uint8_t **data, int *size, int *format, int *subtype, const char **timestamp)
{
	NEED(handle, InvalidReference, "no image handle");
	return get_face(handle, i, data, size, format, subtype, timestamp);
}

EXPORT int EPassGetAdditionalIDLImage(void *handle, int i, const uint8_t **data, int *size, int *format, int *subtype, const char **timestamp)
{
	NEED(handle, InvalidReference, "no image handle");
	return get_face(handle, i, data, size, format, subtype, timestamp);
}

static char *copy_str(char **bump, const uint8_t *v, size_t n)
{
	char *s = memcpy(*bump, v, n);
	s[n] = 0;
	*bump += n + 1;
	return s;
}

/* Fills the (size, text) outputs with the fields of the tags and the list with the names of the
 * A0 template; all of it lives in one block that is freed with EPassFree. */
static int details(int size, const uint8_t *raw, unsigned outer, const unsigned *tags, int **sizes, char ***strs, int count,
	unsigned listtag, int *listCount, char ***list, int *listMax, void **handle)
{
	const uint8_t *p = raw, *dg, *v, *q, *item;
	size_t n, l, il;
	char **ptrs, *bump;
	unsigned t;
	NEED(size > 0 && tlv_next(&p, raw + size, &dg, &n) == outer, DecodingFailed, "not a data group with tag %X", outer);
	*handle = ptrs = block(32 * sizeof(char *) + 2 * n + count + 32);
	bump = (char *)(ptrs + 32);
	for (int i = 0; i < count; i++) {
		v = tlv_find(dg, n, tags[i], &l);
		*sizes[i] = v ? l : 0;
		*strs[i] = v ? copy_str(&bump, v, l) : NULL;
	}
	*listCount = *listMax = 0;
	*list = ptrs;
	if ((q = tlv_find(dg, n, 0xA0, &l)))
		for (v = q + l; *listCount < 32 && (t = tlv_next(&q, v, &item, &il));)
			if (t == listtag) {
				ptrs[(*listCount)++] = copy_str(&bump, item, il);
				if ((int)il > *listMax)
					*listMax = il;
			}
	return OK;
}

/* DG11; docNumbers and tdNumbers both give the other valid travel document numbers. */
EXPORT int EPassGetAdditionalPersonalDetails(int size, const uint8_t *raw, int *fullNameSize, char **fullName,
	int *otherNamesCount, char ***otherNames, int *otherNamesMaxSize, int *personalNumberSize, char **personalNumber,
	int *dateOfBirthSize, char **dateOfBirth, int *placeOfBirthSize, char **placeOfBirth, int *permanentAddressSize,
	char **permanentAddress, int *telephoneNumberSize, char **telephoneNumber, int *professionSize, char **profession,
	int *titleSize, char **title, int *personalSummarySize, char **personalSummary, int *docNumbersSize, char **docNumbers,
	int *custodyInfoSize, char **custodyInfo, int *tdNumbersSize, char **tdNumbers, int *proofOfCitizenshipSize,
	char **proofOfCitizenship, void **handle)
{
	static const unsigned tags[] = { 0x5F0E, 0x5F10, 0x5F2B, 0x5F11, 0x5F42, 0x5F12, 0x5F13, 0x5F14, 0x5F15, 0x5F17, 0x5F18, 0x5F17, 0x5F16 };
	int *sizes[] = { fullNameSize, personalNumberSize, dateOfBirthSize, placeOfBirthSize, permanentAddressSize, telephoneNumberSize,
		professionSize, titleSize, personalSummarySize, docNumbersSize, custodyInfoSize, tdNumbersSize, proofOfCitizenshipSize };
	char **strs[] = { fullName, personalNumber, dateOfBirth, placeOfBirth, permanentAddress, telephoneNumber,
		profession, title, personalSummary, docNumbers, custodyInfo, tdNumbers, proofOfCitizenship };
	return details(size, raw, 0x6B, tags, sizes, strs, 13, 0x5F0F, otherNamesCount, otherNames, otherNamesMaxSize, handle);
}

/* DG12. */
EXPORT int EPassGetAdditionalDocumentDetails(int size, const uint8_t *raw, int *issuingAuthoritySize, char **issuingAuthority,
	int *dateOfIssueSize, char **dateOfIssue, int *otherPeopleNamesCount, char ***otherPeopleNames, int *otherNamesMaxStringSize,
	int *endorsementsSize, char **endorsements, int *taxExitRequirementsSize, char **taxExitRequirements, int *frontImageSize,
	char **frontImage, int *rearImageSize, char **rearImage, int *personalizationTimeSize, char **personalizationTime,
	int *serialNumberSize, char **serialNumber, void **handle)
{
	static const unsigned tags[] = { 0x5F19, 0x5F26, 0x5F1B, 0x5F1C, 0x5F1D, 0x5F1E, 0x5F55, 0x5F56 };
	int *sizes[] = { issuingAuthoritySize, dateOfIssueSize, endorsementsSize, taxExitRequirementsSize, frontImageSize,
		rearImageSize, personalizationTimeSize, serialNumberSize };
	char **strs[] = { issuingAuthority, dateOfIssue, endorsements, taxExitRequirements, frontImage, rearImage,
		personalizationTime, serialNumber };
	return details(size, raw, 0x6C, tags, sizes, strs, 8, 0x5F1A, otherPeopleNamesCount, otherPeopleNames, otherNamesMaxStringSize, handle);
}

EXPORT int EPassConvertImage(int sourceFormat, int size, const uint8_t *data, int targetFormat, int *targetSize, uint8_t **target, void **handle)
{
	buf out = { 0 };
	NEED(size > 0 && data, InvalidParameter, "no image data");
	int r = convert_image(sourceFormat, data, size, targetFormat, &out);
	if (r)
		return r;
	*target = *handle = out.d;
	*targetSize = out.n;
	return OK;
}

/* Bit 0: active authentication (DG15), bit 1: extended access control (DG14). */
EXPORT int EPassGetPassportInfo(void *passport, int *flags, int *eacVersion, int *accessProtocol, void **handle)
{
	NEED(passport, InvalidReference, "no passport");
	int eac = CHIP->dg[0][14].n > 0;
	*flags = (CHIP->dg[0][15].n > 0) | eac << 1;
	*eacVersion = !eac ? 0 : CHIP->auth == 2 ? 2 : 1;
	*accessProtocol = CHIP->auth;
	*handle = block(sizeof CHIP->state);
	memcpy(*handle, &CHIP->state, sizeof CHIP->state);
	return OK;
}

/* ATR of chip.txt, else that of a contactless card without historical bytes. */
EXPORT int EPassGetATR(void *passport, const char **atr)
{
	NEED(passport, InvalidReference, "no passport");
	*atr = key(CHIP, "ATR") ? key(CHIP, "ATR") : "3B80800101";
	return OK;
}

static int max_apdu(chip *c)
{
	return key(c, "MaxAPDUSize") ? atoi(key(c, "MaxAPDUSize")) : 256;
}

EXPORT int EPassSetMaxAPDUSize(void *passport, int size)
{
	NEED(passport, InvalidReference, "no passport");
	NEED(size >= 16 && size <= max_apdu(CHIP), InvalidParameter, "APDU size %d: the chip takes 16 to %d", size, max_apdu(CHIP));
	CHIP->state.apdu = size;
	return OK;
}

EXPORT int EPassGetMaxAPDUSize(void *passport, int *size)
{
	NEED(passport, InvalidReference, "no passport");
	*size = CHIP->state.apdu ? CHIP->state.apdu : max_apdu(CHIP);
	return OK;
}

/* The public key of DG15, or the chip authentication key of DG14. */
static EVP_PKEY *dg_key(chip *c, int dg)
{
	const buf *g = &c->dg[c->app][dg];
	const uint8_t *v, *q, *end, *e, *k;
	size_t n, en;
	if (!(v = tlv_find(g->d, g->n, dg_tags[0][dg], &n)))
		return NULL;
	if (dg == 15)
		return d2i_PUBKEY(NULL, &v, n);
	if (!(v = tlv_find(v, n, 0x31, &n)))
		return NULL;
	for (q = v, end = v + n; tlv_next(&q, end, &e, &en) == 0x30;)
		if (en > sizeof oid_pk_ecdh && !memcmp(e, oid_pk_ecdh, sizeof oid_pk_ecdh)) {
			k = e + sizeof oid_pk_ecdh;
			return d2i_PUBKEY(NULL, &k, en - sizeof oid_pk_ecdh);
		}
	return NULL;
}

/* The chip signs a random challenge with its key of AA.Key; the signature must verify with DG15. */
EXPORT int EPassPerformActiveAuthentication(void *passport)
{
	uint8_t challenge[8];
	buf sig = { 0 };
	NEED(passport, InvalidReference, "no passport");
	NEED(CHIP->auth, CardErrorAccessDenied, "active authentication: access denied before authentication");
	NEED(CHIP->dg[CHIP->app][15].n, NotSupported, "the document has no DG15: no active authentication");
	EVP_PKEY *pub = dg_key(CHIP, 15), *chipkey = chip_key(CHIP, "AA.Key");
	RAND_bytes(challenge, sizeof challenge);
	int ok = sign_data(chipkey, EVP_sha256(), challenge, sizeof challenge, &sig)
		&& verify_data(pub, EVP_sha256(), challenge, sizeof challenge, sig.d, sig.n);
	EVP_PKEY_free(pub);
	EVP_PKEY_free(chipkey);
	free(sig.d);
	NEED(ok, FunctionFailed, "active authentication failed: the chip's signature does not verify with DG15");
	log_msg("active authentication succeeded");
	return OK;
}

static int derive(EVP_PKEY *k, EVP_PKEY *peer, uint8_t *out, size_t *n)
{
	EVP_PKEY_CTX *ctx = k ? EVP_PKEY_CTX_new(k, NULL) : NULL;
	int ok = ctx && peer && EVP_PKEY_derive_init(ctx) > 0 && EVP_PKEY_derive_set_peer(ctx, peer) > 0 && EVP_PKEY_derive(ctx, out, n) > 0;
	EVP_PKEY_CTX_free(ctx);
	return ok;
}

/* Key agreement: the terminal's ephemeral key with the DG14 key, the chip's key of CA.Key with the
 * ephemeral key; both sides must reach the same secret. */
EXPORT int EPassPerformChipAuthentication(void *passport)
{
	uint8_t terminal[256], card[256];
	size_t tn = sizeof terminal, cn = sizeof card;
	EVP_PKEY *eph = NULL;
	NEED(passport, InvalidReference, "no passport");
	NEED(CHIP->auth, CardErrorAccessDenied, "chip authentication: access denied before authentication");
	NEED(CHIP->dg[CHIP->app][14].n, NotSupported, "the document has no DG14: no chip authentication");
	EVP_PKEY *pub = dg_key(CHIP, 14), *chipkey = chip_key(CHIP, "CA.Key");
	EVP_PKEY_CTX *ctx = pub ? EVP_PKEY_CTX_new(pub, NULL) : NULL;
	int ok = ctx && EVP_PKEY_keygen_init(ctx) > 0 && EVP_PKEY_keygen(ctx, &eph) > 0
		&& derive(eph, pub, terminal, &tn) && derive(chipkey, eph, card, &cn) && tn == cn && !memcmp(terminal, card, tn);
	EVP_PKEY_CTX_free(ctx);
	EVP_PKEY_free(eph);
	EVP_PKEY_free(pub);
	EVP_PKEY_free(chipkey);
	NEED(ok, FunctionFailed, "chip authentication failed: no shared secret with the DG14 key");
	CHIP->state.ca = 1;
	log_msg("chip authentication succeeded");
	return OK;
}

/* A terminal certificate with a private key below e in the store; the certificates from e's child
 * down to it are parsed into chain. */
static entry *terminal_below(entry *e, cvcert *chain, int *depth)
{
	entry *c, *t;
	for (int i = 0; *depth < 8 && (c = store_get(CV_ENTRY, e, i)); i++) {
		cv_parse(c->data.d, c->data.n, &chain[(*depth)++]);
		if (c->key.n && chain[*depth - 1].role == 0)
			return c;
		if ((t = terminal_below(c, chain, depth)))
			return t;
		(*depth)--;
	}
	return NULL;
}

/* The chain from the CVCA the chip trusts (TA.CVCA) down to a terminal certificate of the store
 * with a private key, or the one the hook gives: each link verified by the chip, then the terminal
 * (its key, or the hook) signs its challenge. */
int terminal_authentication(void *passport, const ta_hooks *x)
{
	buf trusted = { 0 }, sig = { 0 }, given = { 0 }, calc = { 0 };
	cvcert chain[8], cvca, root;
	uint8_t challenge[8];
	char today[11];
	time_t now = time(NULL);
	entry *e, *t = NULL;
	int depth = 0, r;
	NEED(key(CHIP, "TA.CVCA"), NotSupported, "the document has no terminal authentication");
	NEED(CHIP->state.ca, FunctionFailed, "terminal authentication needs chip authentication first");
	if ((r = read_file(CHIP, key(CHIP, "TA.CVCA"), &trusted)) || (r = cv_parse(trusted.d, trusted.n, &cvca))) {
		free(trusted.d);
		return r;
	}
	for (int i = 0; !t && (e = store_get(CV_ENTRY, NULL, i)); i++)
		if (!cv_parse(e->data.d, e->data.n, &root) && !strcmp(root.chr, cvca.chr))
			t = terminal_below(e, chain, &depth);
	if (x && x->chain && !(r = x->chain(x->ctx, &cvca, chain, t ? depth : 0, &given))) {
		const uint8_t *q = given.d, *s, *v;
		size_t n;
		for (depth = 0, t = NULL; !r && q < given.d + given.n; depth++)
			r = depth == 8 || !tlv_next((s = q, &q), given.d + given.n, &v, &n) ?
				fail(DecodingFailed, "terminal authentication: not a chain of CV certificates") : cv_parse(s, q - s, &chain[depth]);
		for (int i = 0; depth && (e = store_get(0, NULL, i)); i++)	/* the terminal's key, if the store has it */
			if (e->type == CV_ENTRY && e->key.n && e->data.n == (size_t)(q - s) && !memcmp(e->data.d, s, q - s))
				t = e;
	}
	strftime(today, sizeof today, "%Y-%m-%d", gmtime(&now));
	for (int i = 0; !r && i < depth; i++)
		if (!cv_verify(&chain[i], i ? &chain[i - 1] : &cvca) || strcmp(chain[i].exp, today) < 0 || strcmp(chain[i].eff, today) > 0)
			r = fail(InvalidCertificate, "terminal authentication: %s does not verify or is not valid today", chain[i].chr);
	if (depth && !r) {
		const uint8_t *p = t ? t->key.d : NULL;
		EVP_PKEY *k = t ? d2i_AutoPrivateKey(NULL, &p, t->key.n) : NULL, *pub = cv_key(&chain[depth - 1]);
		RAND_bytes(challenge, sizeof challenge);
		sign_data(k, chain[depth - 1].md, challenge, sizeof challenge, &calc);
		if (x && x->sign)
			r = x->sign(x->ctx, &chain[depth - 1], challenge, sizeof challenge, &calc, &sig);
		else
			put(&sig, calc.d, calc.n);
		if (!r && !verify_data(pub, chain[depth - 1].md, challenge, sizeof challenge, sig.d, sig.n))
			r = fail(InvalidKeyReference, "terminal authentication: the key of %s does not sign for it", chain[depth - 1].chr);
		EVP_PKEY_free(k);
		EVP_PKEY_free(pub);
	}
	free(trusted.d);
	free(sig.d);
	free(calc.d);
	free(given.d);
	if (!depth && !r)
		return fail(BuildCertificateChainFailed, "no terminal certificate with a key below the CVCA %s in the store", cvca.chr);
	if (!r) {
		CHIP->state.ta = 1;
		log_msg("terminal authentication succeeded with %s", chain[depth - 1].chr);
	}
	return r;
}

/* In LocalStorage mode only. */
EXPORT int EPassPerformTerminalAuthentication(void *passport)
{
	NEED(passport, InvalidReference, "no passport");
	NEED(terminal_local, NotSupported, "terminal authentication is disabled");
	return terminal_authentication(passport, NULL);
}

/* The SignedData of EF.SOD or EF.SOD of the IDL, its signer information and the document signer
 * certificate inside it. */
static int signed_sod(chip *c, int type, CMS_ContentInfo **cms, CMS_SignerInfo **si, X509 **ds)
{
	const buf *sod;
	const uint8_t *p;
	size_t n;
	int r;
	NEED(type == 1 || type == 8, NotSupported, "file %d carries no document signature", type);
	if ((r = file(c, type, &sod)))
		return r;
	STACK_OF(X509) *certs = NULL;
	STACK_OF(CMS_SignerInfo) *infos;
	*ds = NULL;
	if ((p = tlv_find(sod->d, sod->n, 0x77, &n)) && (*cms = d2i_CMS_ContentInfo(NULL, &p, n))
			&& (infos = CMS_get0_SignerInfos(*cms)) && sk_CMS_SignerInfo_num(infos) && (certs = CMS_get1_certs(*cms))) {
		*si = sk_CMS_SignerInfo_value(infos, 0);
		for (int i = 0; i < sk_X509_num(certs) && !*ds; i++)
			if (!CMS_SignerInfo_cert_cmp(*si, sk_X509_value(certs, i)))
				X509_up_ref(*ds = sk_X509_value(certs, i));
	}
	sk_X509_pop_free(certs, X509_free);
	NEED(*ds, DecodingFailed, "EF.SOD holds no document signer certificate");
	return OK;
}

/* Valid, Invalid (expired or revoked by a list of the store) or NotYetValid. */
static int validity(X509 *x, X509 *issuer)
{
	return X509_cmp_current_time(X509_get0_notBefore(x)) > 0 ? 2
		: X509_cmp_current_time(X509_get0_notAfter(x)) < 0 || store_revoked(x, issuer) ? 1 : 0;
}

/* Passive authentication of the file: the CSCA among cscas that issued the document signer
 * certificate (none given: not checked), the certificate's signature, the file signature and its
 * message digest, the validities. */
int check_signature(chip *c, int type, STACK_OF(X509) *cscas, int *trust, int *dsSignature, int *fileSignature,
	int *digest, int *dsValidity, int *cscaValidity, X509 **issuer)
{
	CMS_ContentInfo *cms = NULL;
	CMS_SignerInfo *si;
	X509 *ds, *csca = NULL;
	X509_ALGOR *alg;
	uint8_t md[EVP_MAX_MD_SIZE];
	unsigned mdn = 0;
	int r = signed_sod(c, type, &cms, &si, &ds);
	if (r) {
		CMS_ContentInfo_free(cms);
		return r;
	}
	for (int i = 0; cscas && i < sk_X509_num(cscas); i++)
		if (X509_check_issued(sk_X509_value(cscas, i), ds) == X509_V_OK
				&& (!csca || X509_verify(ds, X509_get0_pubkey(csca)) != 1))
			csca = sk_X509_value(cscas, i);
	*trust = !cscas ? 2 : !csca;
	*dsSignature = !csca ? 2 : X509_verify(ds, X509_get0_pubkey(csca)) != 1;
	*cscaValidity = !csca ? 3 : validity(csca, NULL);
	*dsValidity = validity(ds, csca);
	if (issuer)
		*issuer = csca;
	CMS_SignerInfo_set1_signer_cert(si, ds);
	*fileSignature = CMS_SignerInfo_verify(si) != 1;
	ASN1_OCTET_STRING **content = CMS_get0_content(cms);
	ASN1_OCTET_STRING *expected = CMS_signed_get0_data_by_OBJ(si, OBJ_nid2obj(NID_pkcs9_messageDigest), -3, V_ASN1_OCTET_STRING);
	CMS_SignerInfo_get0_algs(si, NULL, NULL, &alg, NULL);
	const EVP_MD *mdtype = EVP_get_digestbyobj(alg->algorithm);
	*digest = !(content && *content && expected && mdtype
		&& EVP_Digest((*content)->data, (*content)->length, md, &mdn, mdtype, NULL)
		&& (int)mdn == expected->length && !memcmp(md, expected->data, mdn));
	log_msg("passive authentication of file %d: trust %d, signatures %d/%d, digest %d", type, *trust, *dsSignature, *fileSignature, *digest);
	X509_free(ds);
	CMS_ContentInfo_free(cms);
	return OK;
}

/* Against the CSCAs of the store in LocalStorage mode; the trust is not checked otherwise. */
EXPORT int EPassCheckFileSignature(void *passport, int type, int fetchCSCACertificate, int *trust, int *dsSignature,
	int *fileSignature, int *digest, int *dsValidity, int *cscaValidity)
{
	NEED(passport, InvalidReference, "no passport");
	STACK_OF(X509) *cscas = passive_local ? store_cscas() : NULL;
	int r = check_signature(CHIP, type, cscas, trust, dsSignature, fileSignature, digest, dsValidity, cscaValidity, NULL);
	sk_X509_pop_free(cscas, X509_free);
	return r;
}

EXPORT int EPassCheckFileSignatureWithCSCACertificates(void *passport, int type, int count, const uint8_t **certs, const int *sizes,
	int *trust, int *dsSignature, int *fileSignature, int *digest, int *dsValidity, int *cscaValidity)
{
	NEED(passport, InvalidReference, "no passport");
	STACK_OF(X509) *cscas = sk_X509_new_null();
	int r = OK;
	for (int i = 0; i < count && !r; i++) {
		const uint8_t *p = certs[i];
		X509 *x = d2i_X509(NULL, &p, sizes[i]);
		r = x ? (sk_X509_push(cscas, x), OK) : fail(DecodingFailed, "CSCA certificate %d is not an X.509 certificate", i);
	}
	if (!r)
		r = check_signature(CHIP, type, cscas, trust, dsSignature, fileSignature, digest, dsValidity, cscaValidity, NULL);
	sk_X509_pop_free(cscas, X509_free);
	return r;
}

/* The certificate and the signer identifier (issuer and serial number, DER) stay valid until the
 * next call. */
EXPORT int EPassGetDocumentSignerCertificate(void *passport, int type, int *certSize, uint8_t **cert, int *idSize, uint8_t **id)
{
	static uint8_t *der, *sid;
	CMS_ContentInfo *cms = NULL;
	CMS_SignerInfo *si;
	X509 *ds;
	buf b = { 0 };
	uint8_t *name = NULL, *serial = NULL;
	NEED(passport, InvalidReference, "no passport");
	int r = signed_sod(CHIP, type, &cms, &si, &ds);
	CMS_ContentInfo_free(cms);
	if (r)
		return r;
	OPENSSL_free(der);
	der = NULL;
	*certSize = i2d_X509(ds, &der);
	*cert = der;
	int nn = i2d_X509_NAME(X509_get_issuer_name(ds), &name), sn = i2d_ASN1_INTEGER(X509_get_serialNumber(ds), &serial);
	put(&b, name, nn);
	put(&b, serial, sn);
	free(sid);
	sid = NULL;
	buf out = { 0 };
	put_tlv(&out, 0x30, b.d, b.n);
	*id = sid = out.d;
	*idSize = out.n;
	OPENSSL_free(name);
	OPENSSL_free(serial);
	free(b.d);
	X509_free(ds);
	return OK;
}

/* The certificate store: the references handed out are the store's entries. */
EXPORT int EPassLoadCertificateDatabase(const char *file)
{
	return store_load(file);
}

EXPORT int EPassSaveCertificateDatabase(const char *file)
{
	return store_save(file);
}

static int add_entry(int type, const uint8_t *d, int n, void **ref)
{
	NEED(n > 0, InvalidParameter, "no data");
	return store_add(type, d, n, (entry **)ref);
}

EXPORT int EPassAddCVCertificate(const uint8_t *d, int n, void **ref) { return add_entry(CV_ENTRY, d, n, ref); }
EXPORT int EPassAddX509Certificate(const uint8_t *d, int n, void **ref) { return add_entry(X509_ENTRY, d, n, ref); }
EXPORT int EPassAddRevocationList(const uint8_t *d, int n, void **ref) { return add_entry(REVOCATION_LIST, d, n, ref); }
EXPORT int EPassAddMasterList(const uint8_t *d, int n, void **ref) { return add_entry(MASTER_LIST, d, n, ref); }

/* Children of the parent certificate; the roots without one. */
static int count_entries(int type, entry *parent, int *count)
{
	NEED(!parent || store_find(parent, type), InvalidReference, "not an entry of the certificate store");
	*count = store_count(type, parent);
	return OK;
}

static int get_entry(int type, entry *parent, int index, void **ref)
{
	NEED(!parent || store_find(parent, type), InvalidReference, "not an entry of the certificate store");
	NEED((*ref = store_get(type, parent, index)), InvalidParameter, "no entry %d", index);
	return OK;
}

EXPORT int EPassGetCVCertificateCount(void *parent, int *count) { return count_entries(CV_ENTRY, parent, count); }
EXPORT int EPassGetX509CertificateCount(void *parent, int *count) { return count_entries(X509_ENTRY, parent, count); }
EXPORT int EPassGetRevocationListCount(int *count) { return count_entries(REVOCATION_LIST, NULL, count); }
EXPORT int EPassGetMasterListCount(int *count) { return count_entries(MASTER_LIST, NULL, count); }
EXPORT int EPassGetCVCertificate(void *parent, int index, void **ref) { return get_entry(CV_ENTRY, parent, index, ref); }
EXPORT int EPassGetX509Certificate(void *parent, int index, void **ref) { return get_entry(X509_ENTRY, parent, index, ref); }
EXPORT int EPassGetRevocationList(int index, void **ref) { return get_entry(REVOCATION_LIST, NULL, index, ref); }
EXPORT int EPassGetMasterList(int index, void **ref) { return get_entry(MASTER_LIST, NULL, index, ref); }

static int remove_entry(entry *e, int type)
{
	NEED(store_find(e, type), InvalidReference, "not an entry of the certificate store");
	store_remove(e);
	return OK;
}

EXPORT int EPassRemoveCertificate(void *ref) { return remove_entry(ref, 0); }
EXPORT int EPassRemoveRevocationList(void *ref) { return remove_entry(ref, REVOCATION_LIST); }
EXPORT int EPassRemoveMasterList(void *ref) { return remove_entry(ref, MASTER_LIST); }

static int raw_entry(entry *e, int type, int key, const uint8_t **data, int *size, void **handle)
{
	NEED(store_find(e, type), InvalidReference, "not an entry of the certificate store");
	return copy_out(key ? &e->key : &e->data, size, (uint8_t **)data, handle);
}

EXPORT int EPassGetRawCertificate(void *ref, const uint8_t **d, int *n, void **h) { return raw_entry(ref, 0, 0, d, n, h); }
EXPORT int EPassGetPrivateKey(void *ref, const uint8_t **d, int *n, void **h) { return raw_entry(ref, 0, 1, d, n, h); }
EXPORT int EPassGetRawRevocationList(void *ref, const uint8_t **d, int *n, void **h) { return raw_entry(ref, REVOCATION_LIST, 0, d, n, h); }
EXPORT int EPassGetRawMasterList(void *ref, const uint8_t **d, int *n, void **h) { return raw_entry(ref, MASTER_LIST, 0, d, n, h); }

EXPORT int EPassGetMasterListInfo(void *ref, const char **info)
{
	NEED(store_find(ref, MASTER_LIST), InvalidReference, "not a master list of the certificate store");
	*info = ((entry *)ref)->info;
	return OK;
}

/* The private key (DER, PKCS#1 or PKCS#8) of a CV certificate of the store. */
EXPORT int EPassSetCVCertificateKey(void *ref, const uint8_t *d, int n)
{
	entry *e = ref;
	const uint8_t *p = d;
	EVP_PKEY *k;
	NEED(store_find(e, CV_ENTRY), InvalidReference, "not a CV certificate of the certificate store");
	NEED(n > 0 && (k = d2i_AutoPrivateKey(NULL, &p, n)), DecodingFailed, "not a private key");
	EVP_PKEY_free(k);
	e->key.n = 0;
	put(&e->key, d, n);
	return OK;
}

EXPORT int EPassGetCVCertificateInfo(const uint8_t *d, int n, char **car, char **chr, char **country, char **effective,
	char **expiration, int *terminalType, int *role, char **hash, int *bits, void **handle)
{
	cvcert cv;
	int r = n > 0 ? cv_parse(d, n, &cv) : fail(InvalidParameter, "no data");
	if (r)
		return r;
	char *s = *handle = block(128);
	*car = strcpy(s, cv.car);
	*chr = strcpy(s += 24, cv.chr);
	*country = memcpy(s += 24, cv.chr, 2);
	*effective = strcpy(s += 4, cv.eff);
	*expiration = strcpy(s += 12, cv.exp);
	*hash = strcpy(s + 12, cv.hash);
	*terminalType = cv.type;
	*role = cv.role;
	*bits = cv.bits;
	return OK;
}

/* Subject, issuer (RFC 2253) and the subject's country; valid until the next call. */
EXPORT int EPassGetX509CertificateInfo(const uint8_t *d, int n, const char **subject, const char **issuer, const char **country)
{
	static char names[2][512], c[8];
	const uint8_t *p = d;
	X509 *x = n > 0 ? d2i_X509(NULL, &p, n) : NULL;
	NEED(x, DecodingFailed, "not an X.509 certificate");
	for (int i = 0; i < 2; i++) {
		BIO *b = BIO_new(BIO_s_mem());
		X509_NAME_print_ex(b, i ? X509_get_issuer_name(x) : X509_get_subject_name(x), 0, XN_FLAG_RFC2253);
		int len = BIO_read(b, names[i], sizeof names[i] - 1);
		names[i][len > 0 ? len : 0] = 0;
		BIO_free(b);
	}
	*c = 0;
	X509_NAME_get_text_by_NID(X509_get_subject_name(x), NID_countryName, c, sizeof c);
	X509_free(x);
	*subject = names[0];
	*issuer = names[1];
	*country = c;
	return OK;
}
