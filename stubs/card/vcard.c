/* Stand-in for a contact chip card in a PC/SC reader: a virtual card for Debian's vsmartcard-vpcd reader
 * driver. It connects to the driver's port and answers its messages (2-byte big-endian length, payload):
 * one byte 0 power off, 1 power on, 2 reset (no answer), 4 the ATR; longer payloads are APDUs, answered from
 * the card description file. The card lies in the reader while this program runs.
 * Usage: vcard CARDFILE [PORT] (PORT default 35964, that of reader.conf.d). CARDFILE holds `ATR=hex bytes` and lines
 * `APDU hex=answer hex`; other APDUs get 6D 00. */
#include <arpa/inet.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <unistd.h>

static unsigned char atr[64];
static size_t atr_len;
static char lines[64][1100];
static int nlines;

/* hex digits (spaces allowed) to bytes; returns the count */
static size_t hex(const char *s, unsigned char *out, size_t max)
{
	size_t n = 0;
	unsigned v;
	int k;
	while (n < max && sscanf(s, " %2x%n", &v, &k) == 1) {
		out[n++] = (unsigned char)v;
		s += k;
	}
	return n;
}

static int io(int fd, void *buf, size_t len, int writing)
{
	for (size_t done = 0; done < len;) {
		ssize_t r = writing ? write(fd, (char *)buf + done, len - done) : read(fd, (char *)buf + done, len - done);
		if (r <= 0) return -1;
		done += (size_t)r;
	}
	return 0;
}

static int send_msg(int fd, const unsigned char *data, size_t len)
{
	unsigned char head[2] = { (unsigned char)(len >> 8), (unsigned char)len };
	return io(fd, head, 2, 1) || io(fd, (void *)data, len, 1);
}

int main(int argc, char **argv)
{
	FILE *f = argc > 1 ? fopen(argv[1], "r") : NULL;
	if (!f) {
		fprintf(stderr, "usage: vcard CARDFILE [PORT]\n");
		return 2;
	}
	while (nlines < 64 && fgets(lines[nlines], sizeof lines[0], f)) {
		if (!strncmp(lines[nlines], "ATR=", 4)) atr_len = hex(lines[nlines] + 4, atr, sizeof atr);
		else if (lines[nlines][0] != '#' && strchr(lines[nlines], '=')) nlines++;
	}
	fclose(f);

	struct sockaddr_in addr = { .sin_family = AF_INET, .sin_port = htons(argc > 2 ? atoi(argv[2]) : 35964) };
	addr.sin_addr.s_addr = htonl(INADDR_LOOPBACK);
	int fd = socket(AF_INET, SOCK_STREAM, 0);
	/* the driver listens once pcscd has loaded it: wait for it */
	while (connect(fd, (struct sockaddr *)&addr, sizeof addr)) {
		close(fd);
		sleep(1);
		fd = socket(AF_INET, SOCK_STREAM, 0);
	}

	unsigned char head[2], msg[65536], cmd[65536], answer[65536];
	while (!io(fd, head, 2, 0)) {
		size_t len = (size_t)head[0] << 8 | head[1], n;
		if (io(fd, msg, len, 0)) break;
		if (len == 1) {
			if (msg[0] == 4 && send_msg(fd, atr, atr_len)) break;
			continue;
		}
		const unsigned char *out = (const unsigned char *)"\x6D\x00";
		size_t out_len = 2;
		for (int i = 0; i < nlines; i++) {
			n = hex(lines[i], cmd, sizeof cmd);
			if (n == len && !memcmp(cmd, msg, len)) {
				out_len = hex(strchr(lines[i], '=') + 1, answer, sizeof answer);
				out = answer;
				break;
			}
		}
		if (send_msg(fd, out, out_len)) break;
	}
	return 0;
}
