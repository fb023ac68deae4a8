/* Stand-in for Windows' kernel32: LoadLibraryW (CharSet.Unicode imports of LoadLibrary) loads
 * the named file with dlopen. As on Windows, a module already loaded under the same module name
 * (its file name; a library's soname here) is returned instead of a second copy. Not Windows' code. */
#include <dlfcn.h>
#include <stdint.h>
#include <stdlib.h>
#include <string.h>

__attribute__((visibility("default"))) void *LoadLibraryW(const uint16_t *name)
{
	size_t n = 0, o = 0;
	while (name && name[n])
		n++;
	char *path = malloc(3 * n + 1);
	for (size_t i = 0; i < n; i++) {
		uint32_t c = name[i];
		if (c >= 0xD800 && c < 0xDC00 && i + 1 < n)	/* surrogate pair */
			c = 0x10000 + ((c - 0xD800) << 10) + (name[++i] - 0xDC00);
		if (c < 0x80)
			path[o++] = c;
		else if (c < 0x800)
			path[o++] = 0xC0 | c >> 6, path[o++] = 0x80 | (c & 0x3F);
		else if (c < 0x10000)
			path[o++] = 0xE0 | c >> 12, path[o++] = 0x80 | (c >> 6 & 0x3F), path[o++] = 0x80 | (c & 0x3F);
		else
			path[o++] = 0xF0 | c >> 18, path[o++] = 0x80 | (c >> 12 & 0x3F), path[o++] = 0x80 | (c >> 6 & 0x3F), path[o++] = 0x80 | (c & 0x3F);
	}
	path[o] = 0;
	char *base = strrchr(path, '/');
	void *h = dlopen(base ? base + 1 : path, RTLD_NOW | RTLD_NOLOAD);
	if (!h && name)
		h = dlopen(path, RTLD_NOW | RTLD_LOCAL);
	free(path);
	return h;
}
