/* Stand-in for the swipe reader's VCOM control library (MPR8200Vcom_ApiIntf) and the reader behind it,
   with the SWIG C# entry points the binding Calrefen.SwipeReaderVcomAPI calls. The reader is described by the folder named
   in VCOM_DEVICE (device.txt, see README.md); LED, buzzer and configuration changes go to vcom.log there. */
#include <stdarg.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <time.h>
#include <unistd.h>

enum { API_VERSION = 1, API_NUMBER = 2, API_RELEASE = 0, RC_SUCCESS = 0, RC_ERROR = 1 };
enum { MAX_GROUPS = 16, TEXT = 256 };

typedef struct { char CompileTime[16]; char CompileDate[16]; int Version; int Number; } TAPIInfo;
typedef struct { char Version[64]; } TFwInfo;
typedef void (*DebugFn)(int, const char *, int, const char *, const char *);
typedef struct { DebugFn director; } DebugHandler;

typedef char *(*StringCallback)(const char *);
typedef void (*ArgumentCallback)(const char *, const char *);
static StringCallback make_string;
static ArgumentCallback argument_null;

static const char *led_names[] = { "BLACK", "GREEN", "BLUE", "TURQUOISE", "RED", "YELLOW", "PURPLE", "WHITE" };
static const char *beep_names[] = { "NONE", "SINGLE_BEEP", "DOUBLE_BEEP", "TRIPPLE_BEEP" };

static struct {
	int open, vendor, product, groups, active, digi, led;
	char dir[1024], firmware[64], comment[MAX_GROUPS][TEXT];
} dev;
static int last_code;
static char last_text[TEXT];
static DebugFn debug_fn;
static DebugHandler *debug_handler;
static int debug_level;

static void handler_base(int stamp, const char *domain, int level, const char *function, const char *text)
{
	fprintf(stderr, "%d %s %d %s: %s\n", stamp, domain, level, function, text);
}

/* Ends every operation: keeps the result, tells the debug sinks (errors at level 1, the rest at 2). */
static unsigned int done(const char *function, int ok, const char *fmt, ...)
{
	char text[TEXT];
	va_list ap;
	va_start(ap, fmt);
	vsnprintf(text, sizeof text, fmt, ap);
	va_end(ap);
	function += strncmp(function, "CSharp_", 7) ? 0 : 7;
	last_code = ok ? RC_SUCCESS : RC_ERROR;
	strcpy(last_text, ok ? "" : text);
	if ((ok ? 2 : 1) <= debug_level) {
		if (debug_fn) debug_fn((int)time(NULL), "VCOM", ok ? 2 : 1, function, text);
		if (debug_handler) (debug_handler->director ? debug_handler->director : handler_base)((int)time(NULL), "VCOM", ok ? 2 : 1, function, text);
	}
	return ok;
}

static void log_line(const char *fmt, const char *arg)
{
	char path[1100];
	snprintf(path, sizeof path, "%s/vcom.log", dev.dir);
	FILE *f = fopen(path, "a");
	if (!f) return;
	fprintf(f, fmt, arg);
	fputc('\n', f);
	fclose(f);
}

#define NEED_OPEN if (!dev.open) return done(__func__, 0, "reader not open")

/* SWIG runtime callbacks */
void SWIGRegisterStringCallback_MPR8200Vcom_ApiIntf(StringCallback cb) { make_string = cb; }
void SWIGRegisterExceptionArgumentCallbacks_MPR8200Vcom_ApiIntf(ArgumentCallback null_cb) { argument_null = null_cb; }

/* constants */
int CSharp_API_VERSION_get(void) { return API_VERSION; }
int CSharp_API_NUMBER_get(void) { return API_NUMBER; }
int CSharp_API_RELEASE_get(void) { return API_RELEASE; }
int CSharp_RC_SUCCESS_get(void) { return RC_SUCCESS; }
int CSharp_RC_ERROR_get(void) { return RC_ERROR; }
int CSharp_LED_BLACK_get(void) { return 0; }
int CSharp_LED_GREEN_get(void) { return 1; }
int CSharp_LED_BLUE_get(void) { return 2; }
int CSharp_LED_TURQUOISE_get(void) { return 3; }
int CSharp_LED_RED_get(void) { return 4; }
int CSharp_LED_YELLOW_get(void) { return 5; }
int CSharp_LED_PURPLE_get(void) { return 6; }
int CSharp_LED_WHITE_get(void) { return 7; }
int CSharp_Buzzer_NONE_get(void) { return 0; }
int CSharp_Buzzer_SINGLE_BEEP_get(void) { return 1; }
int CSharp_Buzzer_DOUBLE_BEEP_get(void) { return 2; }
int CSharp_Buzzer_TRIPPLE_BEEP_get(void) { return 3; }

/* info structs */
void *CSharp_new_TAPIInfo(void) { return calloc(1, sizeof(TAPIInfo)); }
void CSharp_delete_TAPIInfo(TAPIInfo *p) { free(p); }
void CSharp_TAPIInfo_CompileTime_set(TAPIInfo *p, const char *v) { snprintf(p->CompileTime, sizeof p->CompileTime, "%s", v ? v : ""); }
char *CSharp_TAPIInfo_CompileTime_get(TAPIInfo *p) { return make_string(p->CompileTime); }
void CSharp_TAPIInfo_CompileDate_set(TAPIInfo *p, const char *v) { snprintf(p->CompileDate, sizeof p->CompileDate, "%s", v ? v : ""); }
char *CSharp_TAPIInfo_CompileDate_get(TAPIInfo *p) { return make_string(p->CompileDate); }
void CSharp_TAPIInfo_Version_set(TAPIInfo *p, int v) { p->Version = v; }
int CSharp_TAPIInfo_Version_get(TAPIInfo *p) { return p->Version; }
void CSharp_TAPIInfo_Number_set(TAPIInfo *p, int v) { p->Number = v; }
int CSharp_TAPIInfo_Number_get(TAPIInfo *p) { return p->Number; }
void *CSharp_new_TFwInfo(void) { return calloc(1, sizeof(TFwInfo)); }
void CSharp_delete_TFwInfo(TFwInfo *p) { free(p); }
char *CSharp_TFwInfo_Version_get(TFwInfo *p) { return make_string(p->Version); }

/* results */
int CSharp_VComGetLastResultCode(void) { return last_code; }
void CSharp_VComGetLastErrorText(char *buf, int len)
{
	if (buf && len > 0) snprintf(buf, (size_t)len < strlen(buf) + 1 ? (size_t)len : strlen(buf) + 1, "%s", last_text);
}
void CSharp_VComSetLastError(int code, const char *text) { last_code = code; snprintf(last_text, sizeof last_text, "%s", text ? text : ""); }

/* reader */
unsigned int CSharp_VComOpen(int vendor, int product)
{
	const char *dir = getenv("VCOM_DEVICE");
	char path[1100], line[TEXT + 32], *eq;
	FILE *f;
	memset(&dev, 0, sizeof dev);
	if (!dir) return done(__func__, 0, "VCOM_DEVICE not set");
	snprintf(dev.dir, sizeof dev.dir, "%s", dir);
	snprintf(path, sizeof path, "%s/device.txt", dir);
	if (!(f = fopen(path, "r"))) return done(__func__, 0, "no reader at %s", path);
	while (fgets(line, sizeof line, f)) {
		line[strcspn(line, "\r\n")] = 0;
		if (line[0] == '#' || !(eq = strchr(line, '='))) continue;
		*eq++ = 0;
		if (!strcmp(line, "VendorId")) dev.vendor = (int)strtol(eq, NULL, 0);
		else if (!strcmp(line, "ProductId")) dev.product = (int)strtol(eq, NULL, 0);
		else if (!strcmp(line, "Firmware")) snprintf(dev.firmware, sizeof dev.firmware, "%s", eq);
		else if (!strcmp(line, "ActiveGroup")) dev.active = atoi(eq);
		else if (!strcmp(line, "DigiDisplay")) dev.digi = atoi(eq) != 0;
		else if (!strncmp(line, "Group", 5) && atoi(line + 5) >= 1 && atoi(line + 5) <= MAX_GROUPS) {
			int n = atoi(line + 5);
			snprintf(dev.comment[n - 1], TEXT, "%s", eq);
			if (n > dev.groups) dev.groups = n;
		}
	}
	fclose(f);
	if (dev.vendor != vendor || dev.product != product)
		return done(__func__, 0, "no reader %04x:%04x (found %04x:%04x)", vendor, product, dev.vendor, dev.product);
	dev.open = 1;
	return done(__func__, 1, "opened %04x:%04x", vendor, product);
}

unsigned int CSharp_VComClose(void) { NEED_OPEN; dev.open = 0; return done(__func__, 1, "closed"); }
unsigned int CSharp_VComIsOpen(void)
{
	char path[1100];
	snprintf(path, sizeof path, "%s/device.txt", dev.dir);
	if (dev.open && access(path, F_OK)) dev.open = 0; /* unplugged: device.txt is gone */
	done(__func__, 1, dev.open ? "open" : "closed");
	return dev.open;
}

unsigned int CSharp_VComGetAPIVersion(TAPIInfo *info)
{
	if (!info) { argument_null("TAPIInfo & type is null", NULL); return 0; }
	info->Version = API_VERSION;
	info->Number = API_NUMBER;
	snprintf(info->CompileDate, sizeof info->CompileDate, "%s", __DATE__);
	snprintf(info->CompileTime, sizeof info->CompileTime, "%s", __TIME__);
	return done(__func__, 1, "API %d.%d", API_VERSION, API_NUMBER);
}

unsigned int CSharp_VComGetFirmwareVersion(TFwInfo *info)
{
	if (!info) { argument_null("TFwInfo & type is null", NULL); return 0; }
	NEED_OPEN;
	snprintf(info->Version, sizeof info->Version, "%s", dev.firmware);
	return done(__func__, 1, "firmware %s", dev.firmware);
}

unsigned int CSharp_VComGetGroupCount(int *value) { NEED_OPEN; *value = dev.groups; return done(__func__, 1, "%d groups", dev.groups); }
unsigned int CSharp_VComGetActiveGroup(int *value) { NEED_OPEN; *value = dev.active; return done(__func__, 1, "group %d", dev.active); }

unsigned int CSharp_VComSetActiveGroup(int value)
{
	char text[16];
	NEED_OPEN;
	if (value < 1 || value > dev.groups) return done(__func__, 0, "no group %d", value);
	dev.active = value;
	snprintf(text, sizeof text, "%d", value);
	log_line("active group %s", text);
	return done(__func__, 1, "group %d", value);
}

unsigned int CSharp_VComGetGroupComment(int value, char *comment)
{
	NEED_OPEN;
	if (value < 1 || value > dev.groups) return done(__func__, 0, "no group %d", value);
	if (comment) snprintf(comment, strlen(comment) + 1, "%s", dev.comment[value - 1]);
	return done(__func__, 1, "group %d: %s", value, dev.comment[value - 1]);
}

unsigned int CSharp_VComDeleteConfig(void)
{
	NEED_OPEN;
	dev.groups = dev.active = 0;
	log_line("%s", "configuration deleted");
	return done(__func__, 1, "configuration deleted");
}

unsigned int CSharp_VComGotoVendorMode(void)
{
	NEED_OPEN;
	dev.open = 0; /* the reader leaves the VCOM channel */
	log_line("%s", "vendor mode");
	return done(__func__, 1, "vendor mode");
}

unsigned int CSharp_VComSetDigiDisplay(unsigned int value)
{
	NEED_OPEN;
	dev.digi = value != 0;
	log_line("digital display %s", dev.digi ? "on" : "off");
	return done(__func__, 1, "digital display %d", dev.digi);
}

unsigned int CSharp_VComGetDigiDisplay(int *value) { NEED_OPEN; *value = dev.digi; return done(__func__, 1, "digital display %d", dev.digi); }

unsigned int CSharp_VComSetLedIndicator(int value)
{
	NEED_OPEN;
	if (value < 0 || value > 7) return done(__func__, 0, "no LED colour %d", value);
	dev.led = value;
	log_line("led %s", led_names[value]);
	return done(__func__, 1, "led %s", led_names[value]);
}

unsigned int CSharp_VComGetLedIndicator(int *value) { NEED_OPEN; *value = dev.led; return done(__func__, 1, "led %s", led_names[dev.led]); }

unsigned int CSharp_VComUseBuzzerIndicator(int value)
{
	NEED_OPEN;
	if (value < 0 || value > 3) return done(__func__, 0, "no buzzer signal %d", value);
	log_line("buzzer %s", beep_names[value]);
	return done(__func__, 1, "buzzer %s", beep_names[value]);
}

/* debugging */
void CSharp_VComSetupDebug(DebugFn fn, int level) { debug_fn = fn; debug_level = level; }
void CSharp_SetupDebugHandler(DebugHandler *handler, int level) { debug_handler = handler; debug_level = level; }
void *CSharp_new_DebugHandler(void) { return calloc(1, sizeof(DebugHandler)); }
void CSharp_delete_DebugHandler(DebugHandler *h) { if (h == debug_handler) debug_handler = NULL; free(h); }
void CSharp_DebugHandler_director_connect(DebugHandler *h, DebugFn director) { h->director = director; }
void CSharp_DebugHandler_OnEvent(DebugHandler *h, int stamp, const char *domain, int level, const char *function, const char *text)
{
	(h->director ? h->director : handler_base)(stamp, domain, level, function, text);
}
void CSharp_DebugHandler_OnEventSwigExplicitDebugHandler(DebugHandler *h, int stamp, const char *domain, int level, const char *function, const char *text)
{
	handler_base(stamp, domain, level, function, text);
}
