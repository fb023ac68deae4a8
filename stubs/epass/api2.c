/* Stand-in for the maker's native ePass library (ePassApi3Native): the legacy API 2 entry points
 * (EPass*) over the stand-in readers and chip of chip.c. Not the maker's code. */
#include <ctype.h>
#include <dirent.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <sys/stat.h>
#include <openssl/evp.h>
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
