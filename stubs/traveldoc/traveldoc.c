/* Stand-in for the native TravelDocumentTools library (with its SWIG C# glue) that
   SwipeDemo's Calrefen.TravelDoc binding loads: parses MRZs (ICAO 9303), boarding pass
   barcodes (IATA Resolution 792) and bank card tracks (ISO 7813), and names airline and
   airport codes from iata-codes.txt beside this library. */
#define _GNU_SOURCE
#include <ctype.h>
#include <dlfcn.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <time.h>

enum { SUCCESS = 0, FAILED = -1, INVALID_ARGUMENTS = -2, NOT_IMPLEMENTED = -3, UNKNOWN = -4 };
enum { MRZ_UNKNOWN, MRZ_TD1, MRZ_TD2, MRZ_TD3, MRZ_VISA };
enum { K_MRZ = 1, K_BCBP, K_CARD };
#define UNKNOWN_STRING "UNKNOWN"

/* Field slots. MRZ: */
enum { DOCTYPE, ISSUER, NAME, PRIMARY, SECONDARY, DOCNUM, DOCCHK, NAT, BIRTH, BIRTHCHK, SEX, EXPIRY,
	EXPCHK, OPT0, OPT1, OPTCHK, COMPOSITE,
	/* BCBP: common (first leg) items, then the items of the leg asked for */
	FORMAT = 0, LEGS, PAXNAME, ETKT, VERSION, PAXDESC, SRCCHECKIN, SRCISSUE, ISSUEDATE, DOCTYPE_B,
	ISSUERDESIG, BAGTAG, PNR, FROM, TO, CARRIER, FLIGHT, FLIGHTDATE, COMPARTMENT, SEAT, SEQ, STATUS,
	AIRLINENUM, SERIAL, SELECTEE, INTLDOC, MARKETING, FFAIRLINE, FFNUMBER, IDAD, FREEBAG, AIRLINEUSE,
	/* bank card */
	PAN = 0, HOLDER, EXPYY, EXPMM, BIN, ACCOUNT, NFIELDS = 40 };

typedef struct { int kind, layout, lines; char d[600]; short off[NFIELDS], len[NFIELDS]; } obj;
static obj *objs[1024];
static char *(*swig_string)(const char *);

void SWIGRegisterStringCallback_TravelDocumentTools(char *(*cb)(const char *)) { swig_string = cb; }

static unsigned add(obj *o)
{
	for (unsigned i = 0; i < sizeof objs / sizeof *objs; i++)
		if (!objs[i]) { objs[i] = o; return i + 1; }
	free(o);
	return 0;
}
static obj *get(unsigned h, int kind)
{
	return h && h <= sizeof objs / sizeof *objs && objs[h - 1] && objs[h - 1]->kind == kind ? objs[h - 1] : NULL;
}
static void del(unsigned h, int kind)
{
	if (get(h, kind)) { free(objs[h - 1]); objs[h - 1] = NULL; }
}
static void put(obj *o, int f, int off, int len, int end) /* a field, cut at the end of its block */
{
	o->off[f] = off;
	o->len[f] = len < end - off ? (len > 0 ? len : 0) : (end > off ? end - off : 0);
}

/* A field as text: MRZ fillers become spaces, trailing blanks go. */
static char *str(unsigned h, int kind, int f)
{
	obj *o = get(h, kind);
	char b[600];
	int n = o ? o->len[f] : 0;
	memcpy(b, o ? o->d + o->off[f] : "", n);
	for (int i = 0; i < n; i++)
		if (kind == K_MRZ && b[i] == '<') b[i] = ' ';
	while (n && b[n - 1] == ' ') n--;
	b[n] = 0;
	return swig_string(o ? b : UNKNOWN_STRING);
}
static char chr(unsigned h, int kind, int f)
{
	obj *o = get(h, kind);
	return !o ? 0 : o->len[f] ? o->d[o->off[f]] : ' ';
}
static int num(const obj *o, int f, int from, int n)
{
	int v = 0;
	for (int i = 0; i < n; i++) v = v * 10 + o->d[o->off[f] + from + i] - '0';
	return v;
}

/* Dates: days since 1970-01-01 of a civil date, and back. */
static long days_from_civil(int y, int m, int d)
{
	y -= m <= 2;
	long era = (y >= 0 ? y : y - 399) / 400, yoe = y - era * 400;
	long doy = (153 * (m + (m > 2 ? -3 : 9)) + 2) / 5 + d - 1;
	return era * 146097 + yoe * 365 + yoe / 4 - yoe / 100 + doy - 719468;
}
static void civil_from_days(long z, int *y, int *m, int *d)
{
	z += 719468;
	long era = (z >= 0 ? z : z - 146096) / 146097, doe = z - era * 146097;
	long yoe = (doe - doe / 1460 + doe / 36524 - doe / 146096) / 365, doy = doe - (365 * yoe + yoe / 4 - yoe / 100);
	long mp = (5 * doy + 2) / 153;
	*d = doy - (153 * mp + 2) / 5 + 1;
	*m = mp < 10 ? mp + 3 : mp - 9;
	*y = yoe + era * 400 + (*m <= 2);
}
static long today(long long now, int *y, int *m, int *d)
{
	time_t t = now;
	struct tm tm;
	localtime_r(&t, &tm);
	*y = tm.tm_year + 1900, *m = tm.tm_mon + 1, *d = tm.tm_mday;
	return days_from_civil(*y, *m, *d);
}

long long CSharp_Now(void) { return time(NULL); }

/* ---- MRZ (ICAO 9303) ---- */

static int check_digit(const char *s, int n)
{
	static const int w[] = { 7, 3, 1 };
	int sum = 0;
	for (int i = 0; i < n; i++)
		sum += w[i % 3] * (isdigit((unsigned char)s[i]) ? s[i] - '0' : isupper((unsigned char)s[i]) ? s[i] - 'A' + 10 : 0);
	return '0' + sum % 10;
}
static int field_ok(const obj *o, int f, int chk)
{
	return !o->len[chk] || check_digit(o->d + o->off[f], o->len[f]) == o->d[o->off[chk]];
}

unsigned CSharp_NewMrzData(const char *src)
{
	if (!src) return 0;
	obj *o = calloc(1, sizeof *o);
	int n = 0, L, line = 0;
	o->kind = K_MRZ;
	for (const char *p = src; *p && n < 132; p++) {
		if (*p == '\r' || *p == '\n') { if (n > line) line = n, o->lines++; continue; }
		o->d[n++] = toupper((unsigned char)*p);
	}
	if (n > line) o->lines++;
	o->layout = n == 90 ? MRZ_TD1 : n == 72 ? MRZ_TD2 : n == 88 ? MRZ_TD3 : MRZ_UNKNOWN;
	if (o->layout == MRZ_TD1) {
		L = 30;
		put(o, DOCNUM, 5, 9, n), put(o, DOCCHK, 14, 1, n), put(o, OPT0, 15, 15, n);
		put(o, BIRTH, 30, 6, n), put(o, BIRTHCHK, 36, 1, n), put(o, SEX, 37, 1, n), put(o, EXPIRY, 38, 6, n);
		put(o, EXPCHK, 44, 1, n), put(o, NAT, 45, 3, n), put(o, OPT1, 48, 11, n), put(o, COMPOSITE, 59, 1, n);
		put(o, NAME, 60, 30, n);
	} else if (o->layout) {
		L = n / 2;
		if (o->d[0] == 'V') o->layout = MRZ_VISA;
		int visa = o->layout == MRZ_VISA;
		put(o, NAME, 5, L - 5, n), put(o, DOCNUM, L, 9, n), put(o, DOCCHK, L + 9, 1, n), put(o, NAT, L + 10, 3, n);
		put(o, BIRTH, L + 13, 6, n), put(o, BIRTHCHK, L + 19, 1, n), put(o, SEX, L + 20, 1, n);
		put(o, EXPIRY, L + 21, 6, n), put(o, EXPCHK, L + 27, 1, n);
		put(o, OPT1, L + 28, L - 28 - (visa ? 0 : o->layout == MRZ_TD3 ? 2 : 1), n);
		if (o->layout == MRZ_TD3) put(o, OPTCHK, n - 2, 1, n);
		if (!visa) put(o, COMPOSITE, n - 1, 1, n);
	}
	if (o->layout) {
		put(o, DOCTYPE, 0, 2, n), put(o, ISSUER, 2, 3, n);
		char *name = o->d + o->off[NAME], *sep = strstr(name, "<<");
		int pl = sep && sep < name + o->len[NAME] ? sep - name : o->len[NAME];
		put(o, PRIMARY, o->off[NAME], pl, o->off[NAME] + o->len[NAME]);
		put(o, SECONDARY, o->off[NAME] + pl + 2, o->len[NAME] - pl - 2, o->off[NAME] + o->len[NAME]);
	}
	o->lines = o->layout == MRZ_TD1 ? 3 : o->layout ? 2 : o->lines;
	return add(o);
}
void CSharp_DeleteMrzData(unsigned h) { del(h, K_MRZ); }
int CSharp_MrzDataGetLayout(unsigned h) { obj *o = get(h, K_MRZ); return o ? o->layout : MRZ_UNKNOWN; }
int CSharp_MrzDataGetNumberOfLines(unsigned h) { obj *o = get(h, K_MRZ); return o ? o->lines : 0; }
char *CSharp_MrzDataGetLine(unsigned h, int line)
{
	obj *o = get(h, K_MRZ);
	char b[50] = "";
	int L = o && o->layout ? (o->layout == MRZ_TD1 ? 30 : o->len[NAME] + 5) : 0;
	if (!o || line < 0 || line >= o->lines) return swig_string(UNKNOWN_STRING);
	if (L) memcpy(b, o->d + line * L, L), b[L] = 0;
	return swig_string(L ? b : "");
}

unsigned CSharp_MrzDataIsValidChecksums(unsigned h)
{
	obj *o = get(h, K_MRZ);
	if (!o || !o->layout) return 0;
	int ok = field_ok(o, DOCNUM, DOCCHK) && field_ok(o, BIRTH, BIRTHCHK) && field_ok(o, EXPIRY, EXPCHK);
	if (o->len[OPTCHK] && o->d[o->off[OPTCHK]] != '<') ok = ok && field_ok(o, OPT1, OPTCHK);
	if (o->len[COMPOSITE]) { /* document number to expiry check, and the optional data */
		char b[64];
		int n = 0;
		const int td1[] = { 5, 25, 30, 7, 38, 7, 48, 11 }, td23[] = { 0, 10, 13, 7, 21, 0 };
		const int *r = o->layout == MRZ_TD1 ? td1 : td23, L = o->layout == MRZ_TD1 ? 0 : o->off[DOCNUM];
		for (int i = 0; i < (o->layout == MRZ_TD1 ? 8 : 6); i += 2) {
			int len = r[i + 1] ? r[i + 1] : o->off[COMPOSITE] - L - r[i];
			memcpy(b + n, o->d + L + r[i], len), n += len;
		}
		ok = ok && check_digit(b, n) == o->d[o->off[COMPOSITE]];
	}
	return ok;
}

static int mrz_expiry(obj *o, long long now, int *months)
{
	int y, m, d, ey = 2000 + num(o, EXPIRY, 0, 2), em = num(o, EXPIRY, 2, 2), ed = num(o, EXPIRY, 4, 2);
	long t = today(now, &y, &m, &d);
	*months = (ey - y) * 12 + em - m - (d > ed);
	return days_from_civil(ey, em, ed) - t;
}
int CSharp_MrzDataCalculateDaysTillExpiry(unsigned h, long long now)
{
	obj *o = get(h, K_MRZ);
	int months;
	return o && o->layout ? mrz_expiry(o, now, &months) : 0;
}
int CSharp_MrzDataCalculateMonthsTillExpiry(unsigned h, long long now)
{
	obj *o = get(h, K_MRZ);
	int months = 0;
	if (o && o->layout) mrz_expiry(o, now, &months);
	return months;
}

static int same(const obj *a, const obj *b, int f)
{
	return a->len[f] == b->len[f] && !memcmp(a->d + a->off[f], b->d + b->off[f], a->len[f]);
}
unsigned CSharp_MrzDataIsEqual(unsigned ha, unsigned hb)
{
	obj *a = get(ha, K_MRZ), *b = get(hb, K_MRZ);
	return a && b && a->layout && b->layout && same(a, b, DOCNUM) && same(a, b, ISSUER) && same(a, b, BIRTH);
}

#define MRZ_S(name, f) char *CSharp_MrzDataGet##name(unsigned h) { return str(h, K_MRZ, f); }
#define MRZ_C(name, f) char CSharp_MrzDataGet##name(unsigned h) { return chr(h, K_MRZ, f); }
#define MRZ_DATE(name, f, at) char *CSharp_MrzDataGet##name(unsigned h) \
	{ obj *o = get(h, K_MRZ); char b[3] = ""; if (o && o->len[f]) memcpy(b, o->d + o->off[f] + at, 2); \
	  return swig_string(o ? b : UNKNOWN_STRING); }
MRZ_S(DocType, DOCTYPE) MRZ_S(IssuingCountry, ISSUER) MRZ_S(PrimaryName, PRIMARY) MRZ_S(SecondaryName, SECONDARY)
MRZ_S(DocNumber, DOCNUM) MRZ_C(DocNumberCheck, DOCCHK) MRZ_S(Nationality, NAT) MRZ_C(BirthCheck, BIRTHCHK)
MRZ_C(Sex, SEX) MRZ_C(ExpiryCheck, EXPCHK) MRZ_S(OptionalDataLine0, OPT0) MRZ_S(OptionalDataLine1, OPT1)
MRZ_C(OptionalCheck, OPTCHK) MRZ_C(CompositeCheck, COMPOSITE)
MRZ_DATE(BirthYear, BIRTH, 0) MRZ_DATE(BirthMonth, BIRTH, 2) MRZ_DATE(BirthDay, BIRTH, 4)
MRZ_DATE(ExpiryYear, EXPIRY, 0) MRZ_DATE(ExpiryMonth, EXPIRY, 2) MRZ_DATE(ExpiryDay, EXPIRY, 4)

/* A name written SURNAME/GIVEN NAMES (boarding pass, card track) against the MRZ's names:
   the surnames agree letter for letter, the first given name starts like the MRZ's. */
static int letters(const char *s, int n, int word, char *out)
{
	int k = 0;
	for (int i = 0; i < n && k < 63 && s[i] != '/' && !(word && k && strchr(" <.", s[i])); i++)
		if (isalpha((unsigned char)s[i])) out[k++] = toupper((unsigned char)s[i]);
	out[k] = 0;
	return k;
}
static int name_matches(const obj *o, int f, const obj *mrz)
{
	char a[64], b[64], c[64], d[64];
	const char *s = o->d + o->off[f], *slash = memchr(s, '/', o->len[f]);
	if (!mrz->layout || !slash || !letters(s, o->len[f], 0, a)) return 0;
	letters(mrz->d + mrz->off[PRIMARY], mrz->len[PRIMARY], 0, b);
	letters(slash + 1, o->len[f] - (slash + 1 - s), 1, c);
	letters(mrz->d + mrz->off[SECONDARY], mrz->len[SECONDARY], 1, d);
	return !strcmp(a, b) && !strncmp(d, c, strlen(c));
}

/* ---- BCBP (IATA Resolution 792) ---- */

static int hex2(const char *s)
{
	char b[3] = { s[0], s[1], 0 }, *e;
	long v = strtol(b, &e, 16);
	return *e || !isxdigit((unsigned char)s[0]) ? -1 : v;
}
static void items(obj *o, const int *f, const int *len, int at, int end)
{
	for (; *len; f++, len++) put(o, *f, at, *len, end), at += *len;
}
/* Reads the whole barcode and keeps the common items and those of leg `seg`; returns the number of legs, 0 if it is no BCBP. */
static int bcbp_parse(const unsigned char *buf, int size, int seg, obj *o)
{
	static const int mf[] = { FORMAT, LEGS, PAXNAME, ETKT }, ml[] = { 1, 1, 20, 1, 0 };
	static const int lf[] = { PNR, FROM, TO, CARRIER, FLIGHT, FLIGHTDATE, COMPARTMENT, SEAT, SEQ, STATUS },
		ll[] = { 7, 3, 3, 3, 5, 3, 1, 4, 5, 1, 0 };
	static const int uf[] = { PAXDESC, SRCCHECKIN, SRCISSUE, ISSUEDATE, DOCTYPE_B, ISSUERDESIG, BAGTAG }, ul[] = { 1, 1, 1, 4, 1, 3, 13, 0 };
	static const int rf[] = { AIRLINENUM, SERIAL, SELECTEE, INTLDOC, MARKETING, FFAIRLINE, FFNUMBER, IDAD, FREEBAG },
		rl[] = { 3, 10, 1, 1, 3, 3, 16, 1, 3, 0 };
	if (!buf || size <= 0) return 0;
	if (size > 3 && buf[0] == ']') buf += 3, size -= 3; /* AIM symbology identifier */
	if (size >= (int)sizeof o->d) return 0;
	memset(o, 0, sizeof *o);
	o->kind = K_BCBP;
	memcpy(o->d, buf, size);
	char *d = o->d;
	int legs = d[1] - '0', pos = 23;
	if (size < 60 || d[0] != 'M' || legs < 1 || legs > 4) return 0;
	items(o, mf, ml, 0, size);
	for (int leg = 0; leg < legs; leg++) {
		int var = pos + 37, end, q = var;
		if (var > size || (end = var + hex2(d + pos + 35)) < var || end > size) return 0;
		if (leg == seg) items(o, lf, ll, pos, pos + 35);
		if (!leg && q + 4 <= end && d[q] == '>') {
			int ulen = hex2(d + q + 2);
			if (ulen < 0 || q + 4 + ulen > end) return 0;
			put(o, VERSION, q + 1, 1, end);
			items(o, uf, ul, q + 4, q + 4 + ulen);
			q += 4 + ulen;
		}
		if (q + 2 <= end) {
			int rlen = hex2(d + q);
			if (rlen < 0 || q + 2 + rlen > end) return 0;
			if (leg == seg) items(o, rf, rl, q + 2, q + 2 + rlen);
			q += 2 + rlen;
		}
		if (leg == seg) put(o, AIRLINEUSE, q, end - q, end);
		pos = end;
	}
	return legs; /* the security data ('^' ...) may follow */
}
int CSharp_GetBcbpNumberOfSegments(const unsigned char *buf, int size)
{
	obj o;
	return bcbp_parse(buf, size, -1, &o);
}
unsigned CSharp_IsBcbpBarcode(const unsigned char *buf, int size) { return CSharp_GetBcbpNumberOfSegments(buf, size) > 0; }
unsigned CSharp_NewBcbpSegment(const unsigned char *buf, int size, int seg)
{
	obj *o = malloc(sizeof *o);
	if (seg >= 0 && seg < bcbp_parse(buf, size, seg, o)) return add(o);
	free(o);
	return 0;
}
void CSharp_DeleteBcbpSegment(unsigned h) { del(h, K_BCBP); }

int CSharp_BcbpSegmentCalculateDateOfFlight(unsigned h, long long now, int *year, int *month, int *day)
{
	obj *o = get(h, K_BCBP);
	int y, m, d;
	if (!o) return INVALID_ARGUMENTS;
	if (o->len[FLIGHTDATE] != 3 || strspn(o->d + o->off[FLIGHTDATE], "0123456789") < 3) return FAILED;
	int doy = num(o, FLIGHTDATE, 0, 3);
	long t = today(now, &y, &m, &d), best = 0, dist = -1;
	for (int cy = y - 1; cy <= y + 1; cy++) { /* the year that puts the flight nearest to now */
		long day1 = days_from_civil(cy, 1, 1), date = day1 + doy - 1;
		if (doy < 1 || date >= days_from_civil(cy + 1, 1, 1)) continue;
		if (dist < 0 || labs(date - t) < dist) dist = labs(date - t), best = date;
	}
	if (dist < 0) return FAILED;
	civil_from_days(best, year, month, day);
	return SUCCESS;
}
char *CSharp_BcbpSegmentGetAirlineDesingatorOfBoardingPassIssuer(unsigned h)
{
	return chr(h, K_BCBP, DOCTYPE_B) == 'B' ? str(h, K_BCBP, ISSUERDESIG) : swig_string(UNKNOWN_STRING);
}
unsigned CSharp_IsBcbpMatchingMrz(unsigned hb, unsigned hm)
{
	obj *b = get(hb, K_BCBP), *m = get(hm, K_MRZ);
	return b && m && name_matches(b, PAXNAME, m);
}

#define BCBP_S(name, f) char *CSharp_BcbpSegmentGet##name(unsigned h) { return str(h, K_BCBP, f); }
#define BCBP_C(name, f) char CSharp_BcbpSegmentGet##name(unsigned h) { return chr(h, K_BCBP, f); }
BCBP_C(FormatCode, FORMAT) BCBP_C(NumberOfLegsEncoded, LEGS) BCBP_S(PassengerName, PAXNAME)
BCBP_C(ElectronicTicketIndicator, ETKT) BCBP_S(OperatingCarrierPnrCode, PNR) BCBP_S(FromCityAirportCode, FROM)
BCBP_S(ToCityAirportCode, TO) BCBP_S(OperatingCarrierDesignator, CARRIER) BCBP_S(FlightNumber, FLIGHT)
BCBP_S(DateOfFlight, FLIGHTDATE) BCBP_C(CompartmentCode, COMPARTMENT) BCBP_S(SeatNumber, SEAT)
BCBP_S(CheckInSequenceNumber, SEQ) BCBP_C(PassengerStatus, STATUS) BCBP_C(VersionNumber, VERSION)
BCBP_C(PassengerDescription, PAXDESC) BCBP_C(SourceOfCheckIn, SRCCHECKIN) BCBP_C(SourceOfBoardingPassIssuance, SRCISSUE)
BCBP_S(DateOfIssueOfBoardingPass, ISSUEDATE) BCBP_C(DocumentType, DOCTYPE_B) BCBP_S(BaggageTagLicencePlateNumber, BAGTAG)
BCBP_S(AirlineNumericCode, AIRLINENUM) BCBP_S(DocumentFormSerialNumber, SERIAL) BCBP_C(SelecteeIndicator, SELECTEE)
BCBP_C(InternationalDocumentationVerification, INTLDOC) BCBP_S(MarketingCarrierDesignator, MARKETING)
BCBP_S(FrequentFlyerAirlineDesignator, FFAIRLINE) BCBP_S(FrequentFlyerNumber, FFNUMBER) BCBP_C(IdAdIndicator, IDAD)
BCBP_S(FreeBaggageAllowence, FREEBAG) BCBP_S(IndividualAirlineUse, AIRLINEUSE)

/* ---- barcode symbology: the AIM identifier "]" + code character the scanner puts in front ---- */

#define BCR_TYPES "zQLdCAEISR"
char CSharp_GetBarcodeType(const unsigned char *buf, int size)
{
	return buf && size >= 3 && buf[0] == ']' && buf[1] && strchr(BCR_TYPES, buf[1]) ? buf[1] : 0;
}

/* ---- bank cards (ISO 7813 tracks 1 and 2, ISO 7812 card numbers) ---- */

#define ISSUERS X(INVALID, "Invalid") X(OTHER, "Other") X(MASTERCARD, "MasterCard") \
	X(DINERS_CLUB, "Diners Club / Carte Blanche") X(AMERICAN_EXPRESS, "American Express") X(VISA, "Visa") \
	X(DISCOVER, "Discover") X(JPN_CREDIT_BUREAU, "JCB") X(AIRPLUS_COMPANY, "AirPlus Company Card") \
	X(AIRPLUS_CARGO, "AirPlus Cargo Card")
#define X(id, name) char *CSharp_ISSUER_##id##_get(void) { return swig_string(name); }
ISSUERS
#undef X
enum {
#define X(id, name) I_##id,
	ISSUERS
#undef X
};

unsigned CSharp_NewBankCard(const unsigned char *buf, int size)
{
	if (!buf || size < 0) return 0;
	obj *o = calloc(1, sizeof *o);
	o->kind = K_CARD;
	memcpy(o->d, buf, size < (int)sizeof o->d - 1 ? size : (int)sizeof o->d - 1);
	char *t1 = strstr(o->d, "%B"), *t2 = strchr(o->d, ';'), *p, *e;
	if (t1 && (e = strchr(p = t1 + 2, '^')) && strchr(e + 1, '^')) { /* %B PAN ^ NAME ^ YYMM ... */
		put(o, PAN, p - o->d, e - p, 600);
		put(o, HOLDER, e + 1 - o->d, strchr(e + 1, '^') - e - 1, 600);
		e = strchr(e + 1, '^');
	} else if (t2 && (e = strchr(p = t2 + 1, '='))) /* ; PAN = YYMM ... */
		put(o, PAN, p - o->d, e - p, 600);
	else e = NULL;
	if (e && strspn(e + 1, "0123456789") >= 4) put(o, EXPYY, e + 1 - o->d, 2, 600), put(o, EXPMM, e + 3 - o->d, 2, 600);
	if (o->len[PAN] > 19 || (int)strspn(o->d + o->off[PAN], "0123456789") < o->len[PAN]) o->len[PAN] = 0;
	put(o, BIN, o->off[PAN], o->len[PAN] >= 8 ? 6 : 0, 600);
	put(o, ACCOUNT, o->off[PAN] + 6, o->len[PAN] >= 8 ? o->len[PAN] - 7 : 0, 600);
	return add(o);
}
void CSharp_DeleteBankCard(unsigned h) { del(h, K_CARD); }

static int issuer(const obj *o)
{
	const char *p = o->d + o->off[PAN];
	int n = o->len[PAN], sum = 0, p2, p3, p4;
	if (n < 8) return I_INVALID;
	for (int i = 0; i < n; i++) { /* Luhn check digit */
		int v = (p[n - 1 - i] - '0') * (i % 2 ? 2 : 1);
		sum += v > 9 ? v - 9 : v;
	}
	if (sum % 10) return I_INVALID;
	sscanf(p, "%2d", &p2), sscanf(p, "%3d", &p3), sscanf(p, "%4d", &p4);
	return p[0] == '4' ? I_VISA : p2 >= 51 && p2 <= 55 ? I_MASTERCARD : p4 >= 2221 && p4 <= 2720 ? I_MASTERCARD
		: p2 == 34 || p2 == 37 ? I_AMERICAN_EXPRESS : p4 >= 3528 && p4 <= 3589 ? I_JPN_CREDIT_BUREAU
		: (p3 >= 300 && p3 <= 305) || p2 == 36 || p2 == 38 || p2 == 39 ? I_DINERS_CLUB
		: p4 == 6011 || p2 == 65 || (p3 >= 644 && p3 <= 649) ? I_DISCOVER
		: p[0] == '1' ? I_AIRPLUS_COMPANY /* UATP numbers */ : I_OTHER;
}
char *CSharp_BankCardGetNameOfIssuer(unsigned h)
{
	obj *o = get(h, K_CARD);
	if (!o) return swig_string(UNKNOWN_STRING);
	switch (issuer(o)) {
#define X(id, name) case I_##id: return swig_string(name);
	ISSUERS
#undef X
	}
	return NULL;
}
/* Maestro's ranges (50, 56-69 outside the networks above) carry the EC cards. */
short CSharp_BankCardGetType(unsigned h)
{
	obj *o = get(h, K_CARD);
	int i = o ? issuer(o) : I_INVALID;
	return i == I_INVALID ? 0 : i != I_OTHER ? 2 : strchr("56", o->d[o->off[PAN]]) ? 1 : 0;
}
int CSharp_BankCardCalculateDaysTillExpiry(unsigned h, long long now)
{
	obj *o = get(h, K_CARD);
	int y, m, d;
	if (!o || !o->len[EXPYY]) return 0;
	int ey = 2000 + num(o, EXPYY, 0, 2), em = num(o, EXPMM, 0, 2);
	return days_from_civil(ey + (em == 12), em % 12 + 1, 1) - 1 - today(now, &y, &m, &d); /* valid through the month */
}
int CSharp_IsBankCardMatchingMrz(unsigned hc, unsigned hm)
{
	obj *c = get(hc, K_CARD), *m = get(hm, K_MRZ);
	return !c || !m ? INVALID_ARGUMENTS : name_matches(c, HOLDER, m) ? SUCCESS : FAILED;
}
#define CARD_S(name, f) char *CSharp_BankCardGet##name(unsigned h) { return str(h, K_CARD, f); }
CARD_S(Pan, PAN) CARD_S(NameOfHolder, HOLDER) CARD_S(BankIdentificationCode, BIN) CARD_S(AccountNumber, ACCOUNT)
CARD_S(ExpiryYear, EXPYY) CARD_S(ExpiryMonth, EXPMM)

/* ---- airline and airport names: iata-codes.txt beside this library, lines KIND;IATA;ICAO;NAME ---- */

static char *code_name(const char *code, const char *kinds)
{
	Dl_info info;
	char path[4096], line[256], *f[4], *s;
	FILE *fp = NULL;
	if (code && dladdr((void *)code_name, &info) && strlen(info.dli_fname) < sizeof path - 16) {
		strcpy(path, info.dli_fname);
		strcpy((s = strrchr(path, '/')) ? s + 1 : path, "iata-codes.txt");
		fp = fopen(path, "r");
	}
	while (fp && fgets(line, sizeof line, fp)) {
		line[strcspn(line, "\r\n")] = 0;
		s = line;
		for (int i = 0; i < 4; i++) f[i] = strsep(&s, ";");
		if (line[0] != '#' && f[3] && strchr(kinds, line[0]) && (!strcasecmp(code, f[1]) || (*f[2] && !strcasecmp(code, f[2])))) {
			fclose(fp);
			return swig_string(f[3]);
		}
	}
	if (fp) fclose(fp);
	return swig_string(UNKNOWN_STRING);
}
char *CSharp_AirlineIataCodeToName(const char *code) { return code_name(code, "A"); }
char *CSharp_AirportIataCodeToName(const char *code) { return code_name(code, "PC"); }

/* ---- constants ---- */

#define CONST(type, name, v) type CSharp_##name##_get(void) { return v; }
CONST(int, SUCCESS, SUCCESS) CONST(int, FAILED, FAILED) CONST(int, INVALID_ARGUMENTS, INVALID_ARGUMENTS)
CONST(int, NOT_IMPLEMENTED, NOT_IMPLEMENTED) CONST(int, UNKNOWN, UNKNOWN)
CONST(char, BCR_TYPE_INVALID, 0) CONST(char, BCR_TYPE_AEM_ATZTEC, 'z') CONST(char, BCR_TYPE_AEM_QR, 'Q')
CONST(char, BCR_TYPE_AEM_PDF, 'L') CONST(char, BCR_TYPE_AEM_DM, 'd') CONST(char, BCR_TYPE_AEM_CODE128, 'C')
CONST(char, BCR_TYPE_AEM_CODE39, 'A') CONST(char, BCR_TYPE_AEM_EAN13, 'E') CONST(char, BCR_TYPE_AEM_IN2OF5, 'I')
CONST(char, BCR_TYPE_AEM_INDU2OF5_1, 'S') CONST(char, BCR_TYPE_AEM_INDU2OF5_2, 'R')
CONST(int, MRZ_UNKNOWN, MRZ_UNKNOWN) CONST(int, MRZ_ICAO_TD1, MRZ_TD1) CONST(int, MRZ_ICAO_TD2, MRZ_TD2)
CONST(int, MRZ_ICAO_PASSPORT, MRZ_TD3) CONST(int, MRZ_ICAO_VISA, MRZ_VISA)
CONST(short, MSR_UNKNOWN, 0) CONST(short, MSR_EC_CARD, 1) CONST(short, MSR_CREDIT_CARD, 2)
char *CSharp_UNKNOWN_STRING_get(void) { return swig_string(UNKNOWN_STRING); }
