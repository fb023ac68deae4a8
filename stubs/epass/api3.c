/* Stand-in for the maker's native ePass library (ePassApi3Native): the API 3 entry points (ePass*)
 * for the session, readers, vendor commands, logging, and the raw APDU exchange with a reader's
 * chip. Not the maker's code. */
#include <dirent.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <sys/stat.h>
#include <time.h>
#include <unistd.h>
#include <openssl/rand.h>
#include "epass.h"
#include "tree.h"

enum { NoSupportedDevice = 201 };
/* Calrefen.ePass.ReaderState and LogLevel */
enum { StateError = -2, StateAbsent = 0, StatePresent = 1 };
enum { LogError = 1, LogInfo = 3 };

static int initialized;

EXPORT int ePassInitialize(void)
{
	initialized = 1;
	log_msg("API 3 initialized");
	return OK;
}

EXPORT int ePassTerminate(void)
{
	if (!initialized)
		return fail(NotInitialized, "API 3 not initialized");
	initialized = 0;
	log_msg("API 3 terminated");
	return OK;
}

EXPORT int ePassGetLastErrorMessage(char *message, int *size)
{
	return str_out(get_last_error(), message, size);
}

/* Logging: a registered callback, or else a text kept per thread. Errors are of level Error,
 * other messages of level Info. */
static void (*callback)(int level, const char *message);
static int callback_level;
static __thread buf thread_log;
static __thread int thread_level, thread_pretty, thread_active;

static void log_api3(const char *s)
{
	int level = strncmp(s, "error ", 6) ? LogInfo : LogError;
	if (callback && level <= callback_level)
		callback(level, s);
	if (thread_active && level <= thread_level) {
		char t[32];
		time_t now = time(NULL);
		if (thread_pretty) {
			strftime(t, sizeof t, "%H:%M:%S ", localtime(&now));
			put(&thread_log, t, strlen(t));
			put(&thread_log, level == LogError ? "[Error] " : "[Info] ", level == LogError ? 8 : 7);
		}
		put(&thread_log, s, strlen(s));
		put(&thread_log, "\n", 1);
	}
}

EXPORT int ePassRegisterLogging(int level, void (*f)(int, const char *))
{
	callback = f;
	callback_level = level;
	log_hook = log_api3;
	return OK;
}

/* Has no effect while a logging callback is registered. */
EXPORT int ePassThreadStartLogging(int level, int pretty)
{
	log_hook = log_api3;
	if (callback)
		return OK;
	free(thread_log.d);
	thread_log = (buf) { 0 };
	thread_level = level;
	thread_pretty = pretty;
	thread_active = 1;
	return OK;
}

/* Reports the text's size when text is NULL; else hands it out and stops the thread's logging. */
EXPORT int ePassThreadGetLoggingText(char *text, int *size)
{
	if (!thread_active)
		return PropertyNotFound;
	put(&thread_log, "", 1);
	thread_log.n--;
	int r = str_out((char *)thread_log.d, text, size);
	if (!r && text) {
		thread_active = 0;
		free(thread_log.d);
		thread_log = (buf) { 0 };
	}
	return r;
}

/* Readers */

static int contact(const char *name)
{
	const char *p = strstr(name, "CT");
	return p && (p == name || p[-1] == ' ') && (!p[2] || p[2] == ' ');
}

/* Whether the reader matches the filter: Any, AnyCL (contactless), AnyCT (contact readers, "CT"
 * a word of their name), None, or a part of the reader name. */
static int matches(const char *name, const char *filter)
{
	if (!strcmp(filter, "Any"))
		return 1;
	if (!strcmp(filter, "AnyCL") || !strcmp(filter, "AnyCT"))
		return contact(name) == (filter[4] == 'T');
	return strcmp(filter, "None") && strstr(name, filter);
}

static int is_reader(const struct dirent *e)
{
	char path[1400];
	struct stat st;
	snprintf(path, sizeof path, "%s/%s", readers_dir(), e->d_name);
	return *e->d_name != '.' && !stat(path, &st) && S_ISDIR(st.st_mode);
}

/* Calls f for each reader matching the filter, in name order, until f returns nonzero. */
static int each_reader(const char *filter, int (*f)(const char *name, void *ctx), void *ctx)
{
	struct dirent **list;
	int n = scandir(readers_dir(), &list, is_reader, alphasort), stop = 0;
	for (int i = 0; i < n; i++) {
		if (!stop && matches(list[i]->d_name, filter))
			stop = f(list[i]->d_name, ctx);
		free(list[i]);
	}
	if (n > 0)
		free(list);
	return stop;
}

static int reader_state(const char *reader)
{
	char path[1400];
	struct stat st;
	snprintf(path, sizeof path, "%s/%s", readers_dir(), reader);
	if (!*reader || stat(path, &st) || !S_ISDIR(st.st_mode))
		return StateError;
	strcat(path, "/chip.txt");
	return antenna_on(reader) && !stat(path, &st) ? StatePresent : StateAbsent;
}

struct enum_ctx { void (*f)(void *ctx, const char *s); void *ctx; };

static int enum_one(const char *name, void *ctx)
{
	struct enum_ctx *e = ctx;
	e->f(e->ctx, name);
	return 0;
}

EXPORT int ePassEnumerateReader(const char *filter, void (*f)(void *, const char *), void *ctx)
{
	struct enum_ctx e = { f, ctx };
	if (!filter || !f)
		return fail(InvalidParameter, "no filter or function");
	each_reader(filter, enum_one, &e);
	return OK;
}

static int with_document(const char *name, void *found)
{
	if (reader_state(name) != StatePresent)
		return 0;
	snprintf(found, 256, "%s", name);
	return 1;
}

static void sleep_ms(int ms)
{
	usleep(ms * 1000);
}

EXPORT int ePassWaitForPassport(const char *filter, int timeout, char *reader, int *size)
{
	char found[256];
	if (!filter)
		return fail(InvalidParameter, "no reader");
	for (int waited = 0; !each_reader(filter, with_document, found); waited += 20) {
		if (waited >= timeout)
			return fail(FunctionFailed, "no document on '%s' within %d ms", filter, timeout);
		sleep_ms(20);
	}
	return str_out(found, reader, size);
}

EXPORT int ePassGetReaderStateChanged(const char *reader, int old, int timeout)
{
	int state, waited = 0;
	while ((state = reader_state(reader ? reader : "")) == old && state != StateError && waited < timeout) {
		sleep_ms(20);
		waited += 20;
	}
	return state;
}

/* Vendor commands: firmware version (Firmware= in the reader folder's reader.txt), antenna and
 * bitrate (kept per reader, 106 kbit/s at start). */
static struct { char reader[256]; int bitrate; } rates[32];

static int *bitrate(const char *reader)
{
	int i;
	for (i = 0; i < 31 && *rates[i].reader && strcmp(rates[i].reader, reader); i++)
		;
	snprintf(rates[i].reader, sizeof rates[i].reader, "%s", reader);
	return &rates[i].bitrate;
}

static int firmware(const char *reader, char *out, size_t n)
{
	char path[1400], line[256];
	FILE *f;
	int found = 0;
	snprintf(path, sizeof path, "%s/%s/reader.txt", readers_dir(), reader);
	if (!(f = fopen(path, "r")))
		return 0;
	while (!found && fgets(line, sizeof line, f))
		if (!strncmp(line, "Firmware=", 9)) {
			line[strcspn(line, "\r\n")] = 0;
			snprintf(out, n, "%s", line + 9);
			found = 1;
		}
	fclose(f);
	return found;
}

EXPORT int ePassSendVendorCommand(const char *reader, int cmd, uint8_t *result, int *size)
{
	char text[256];
	uint8_t byte;
	const void *data = &byte;
	int n = 1;
	if (!reader || reader_state(reader) == StateError)
		return fail(InvalidParameter, "unknown reader '%s'", reader ? reader : "");
	switch (cmd) {
	case 0x01:
		if (!firmware(reader, text, sizeof text))
			return fail(NoSupportedDevice, "reader '%s' reports no firmware version", reader);
		data = text;
		n = strlen(text);
		break;
	case 0x10: byte = antenna_on(reader); break;
	case 0x11:
	case 0x12:
		if (antenna_on(reader) != (cmd == 0x11))
			set_antenna(reader, cmd == 0x11);
		n = 0;
		break;
	case 0x20: byte = *bitrate(reader); break;
	case 0x21: case 0x22: case 0x23: case 0x24:
		*bitrate(reader) = cmd - 0x21;
		n = 0;
		break;
	default:
		return fail(NoSupportedDevice, "reader '%s' does not support vendor command 0x%02X", reader, cmd);
	}
	if (n && (!result || *size < n))
		return fail(InsufficientBuffer, "vendor command result needs %d bytes", n);
	memcpy(result, data, n);
	*size = n;
	return OK;
}

/* APDUs to a chip outside secure messaging: SELECT of the passport or driving licence
 * application, GET CHALLENGE; reading and selecting files needs secure messaging, so they are
 * refused. */
int chip_apdu(chip *c, const uint8_t *apdu, int size, uint8_t *r)
{
	static const uint8_t mrtd[] = { 0xA0, 0, 0, 2, 0x47, 0x10, 0x01 }, idl[] = { 0xA0, 0, 0, 2, 0x48, 0x02, 0x00 };
	int n = 0, sw;
	if (size < 4 || (size > 4 && size != 5 && size < 5 + apdu[4]))
		sw = 0x6700;
	else if (apdu[1] == 0xA4 && apdu[2] == 0x04 && size > 5) {
		int app = apdu[4] == sizeof mrtd && !memcmp(apdu + 5, mrtd, sizeof mrtd) ? 0 :
			apdu[4] == sizeof idl && !memcmp(apdu + 5, idl, sizeof idl) && key(c, "IDL.Key") ? 1 : -1;
		sw = app < 0 ? 0x6A82 : 0x9000;
	} else if (apdu[1] == 0x84) {
		n = size == 5 && apdu[4] ? apdu[4] : 8;
		RAND_bytes(r, n);
		sw = 0x9000;
	} else if (apdu[1] == 0xA4 || apdu[1] == 0xB0 || apdu[1] == 0xB1)
		sw = 0x6982;
	else
		sw = 0x6D00;
	r[n++] = sw >> 8;
	r[n++] = sw;
	return n;
}

/* An APDU to the chip on a reader; the response is given as hex text. */
EXPORT int EPassSendAPDU(const char *reader, const uint8_t *apdu, int size, char **response)
{
	uint8_t r[258];
	int n;
	chip *c;
	*response = NULL;
	if (!apdu || size < 0)
		return fail(InvalidParameter, "no APDU");
	int res = chip_open(reader ? reader : "", &c);
	if (res)
		return res;
	n = chip_apdu(c, apdu, size, r);
	chip_free(c);
	*response = malloc(2 * n + 1);
	for (int i = 0; i < n; i++)
		sprintf(*response + 2 * i, "%02X", r[i]);
	log_msg("APDU to '%s': SW %02X%02X", reader, r[n - 2], r[n - 1]);
	return OK;
}
