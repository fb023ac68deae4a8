/* Stand-in for the maker's native ePass library (ePassApi3Native): the API 3 property tree, its
 * handles and the ePassMap*, ePassList*, ePassItemGetInfo and ePassDestroyHandle entry points.
 * Not the maker's code. */
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <pthread.h>
#include <openssl/evp.h>
#include "epass.h"
#include "tree.h"

static node *node_new(int type)
{
	node *n = calloc(1, sizeof *n);
	n->type = type;
	n->refs = 1;
	return n;
}

node *map_new(void) { return node_new(T_MAP); }
node *list_new(void) { return node_new(T_LIST); }
node *val_int(int32_t i) { node *n = node_new(T_INT); n->v.i = i; return n; }
node *val_bigint(int64_t l) { node *n = node_new(T_BIGINT); n->v.l = l; return n; }
node *val_double(double d) { node *n = node_new(T_DOUBLE); n->v.d = d; return n; }

node *val_blob(const void *p, size_t len)
{
	node *n = node_new(T_BLOB);
	n->s = malloc(len + 1);
	memcpy(n->s, p, len);
	n->s[len] = 0;
	n->n = len;
	return n;
}

node *val_str(const char *s)
{
	node *n = val_blob(s, strlen(s));
	n->type = T_STRING;
	return n;
}

node *node_ref(node *n)
{
	__atomic_add_fetch(&n->refs, 1, __ATOMIC_SEQ_CST);
	return n;
}

void node_free(node *n)
{
	if (!n || __atomic_sub_fetch(&n->refs, 1, __ATOMIC_SEQ_CST) > 0)
		return;
	for (int i = 0; i < n->count; i++) {
		if (n->keys)
			free(n->keys[i]);
		node_free(n->items[i]);
	}
	if (n->ext_free)
		n->ext_free(n->ext);
	free(n->keys);
	free(n->items);
	free(n->s);
	free(n->json);
	free(n);
}

static int find(node *m, const char *key)
{
	for (int i = 0; i < m->count; i++)
		if (!strcmp(m->keys[i], key))
			return i;
	return -1;
}

node *map_get(node *m, const char *key)
{
	int i = find(m, key);
	return i < 0 ? NULL : m->items[i];
}

static void grow(node *c)
{
	if (c->count < c->cap)
		return;
	c->cap = c->cap ? 2 * c->cap : 8;
	c->items = realloc(c->items, c->cap * sizeof *c->items);
	if (c->type == T_MAP)
		c->keys = realloc(c->keys, c->cap * sizeof *c->keys);
}

node *map_set_node(node *m, const char *key, node *v)
{
	int i = find(m, key);
	if (i >= 0) {
		node_free(m->items[i]);
		m->items[i] = v;
		return v;
	}
	grow(m);
	m->keys[m->count] = strdup(key);
	m->items[m->count++] = v;
	return v;
}

node *map_set_str(node *m, const char *key, const char *s) { return map_set_node(m, key, val_str(s)); }
node *map_set_int(node *m, const char *key, int32_t i) { return map_set_node(m, key, val_int(i)); }
node *map_set_bigint(node *m, const char *key, int64_t l) { return map_set_node(m, key, val_bigint(l)); }
node *map_set_double(node *m, const char *key, double d) { return map_set_node(m, key, val_double(d)); }
node *map_set_blob(node *m, const char *key, const void *p, size_t n) { return map_set_node(m, key, val_blob(p, n)); }

void map_remove(node *m, const char *key)
{
	int i = find(m, key);
	if (i < 0)
		return;
	free(m->keys[i]);
	node_free(m->items[i]);
	m->count--;
	memmove(m->keys + i, m->keys + i + 1, (m->count - i) * sizeof *m->keys);
	memmove(m->items + i, m->items + i + 1, (m->count - i) * sizeof *m->items);
}

node *list_add_node(node *l, node *v)
{
	grow(l);
	l->items[l->count++] = v;
	return v;
}

node *list_add_str(node *l, const char *s) { return list_add_node(l, val_str(s)); }
node *list_add_int(node *l, int32_t i) { return list_add_node(l, val_int(i)); }
node *list_add_blob(node *l, const void *p, size_t n) { return list_add_node(l, val_blob(p, n)); }

node *list_get(node *l, int i)
{
	return i >= 0 && i < l->count ? l->items[i] : NULL;
}

/* Handles are indexes + 1 into this table of node references. */
static pthread_mutex_t lock = PTHREAD_MUTEX_INITIALIZER;
static node **handles, *global;
static size_t nhandles;

node *settings(void)
{
	pthread_mutex_lock(&lock);
	if (!global)
		global = map_new();
	pthread_mutex_unlock(&lock);
	return global;
}

void *node_handle(node *n)
{
	size_t i;
	pthread_mutex_lock(&lock);
	for (i = 0; i < nhandles && handles[i]; i++)
		;
	if (i == nhandles) {
		nhandles = nhandles ? 2 * nhandles : 64;
		handles = realloc(handles, nhandles * sizeof *handles);
		memset(handles + i, 0, (nhandles - i) * sizeof *handles);
	}
	handles[i] = node_ref(n);
	pthread_mutex_unlock(&lock);
	return (void *)(i + 1);
}

node *node_from_handle(void *h)
{
	size_t i = (size_t)h;
	node *n;
	if (!h)
		return settings();
	pthread_mutex_lock(&lock);
	n = i <= nhandles ? handles[i - 1] : NULL;
	pthread_mutex_unlock(&lock);
	return n;
}

node *setting(node *m, const char *key)
{
	node *v = m ? map_get(m, key) : NULL;
	return v ? v : map_get(settings(), key);
}

/* Any number node as a 64-bit integer. */
static int num(node *v, int64_t *out)
{
	if (v->type == T_INT)
		*out = v->v.i;
	else if (v->type == T_BIGINT)
		*out = v->v.l;
	else if (v->type == T_DOUBLE)
		*out = (int64_t)v->v.d;
	else
		return InvalidParameter;
	return OK;
}

int64_t setting_num(node *m, const char *key, int64_t deft)
{
	node *v = setting(m, key);
	int64_t l;
	return v && num(v, &l) == OK ? l : deft;
}

/* JSON */
static void put_s(buf *b, const char *s) { put(b, s, strlen(s)); }

static void json_str(buf *b, const char *s, size_t n)
{
	char e[8];
	put_s(b, "\"");
	for (size_t i = 0; i < n; i++) {
		unsigned char c = s[i];
		if (c == '"' || c == '\\')
			put(b, "\\", 1), put(b, &c, 1);
		else if (c < 0x20)
			snprintf(e, sizeof e, "\\u%04x", c), put_s(b, e);
		else
			put(b, &c, 1);
	}
	put_s(b, "\"");
}

static void json(buf *b, node *n, int pretty, int depth)
{
	char t[64];
	switch (n->type) {
	case T_INT: snprintf(t, sizeof t, "%d", n->v.i); put_s(b, t); break;
	case T_BIGINT: snprintf(t, sizeof t, "%lld", (long long)n->v.l); put_s(b, t); break;
	case T_DOUBLE:	/* the shortest of 15 or 17 digits that reads back the same */
		snprintf(t, sizeof t, "%.15g", n->v.d);
		if (strtod(t, NULL) != n->v.d)
			snprintf(t, sizeof t, "%.17g", n->v.d);
		put_s(b, t);
		break;
	case T_STRING: json_str(b, n->s, n->n); break;
	case T_BLOB: {
		/* blobs as base64 text */
		char *e = malloc(4 * (n->n / 3 + 1) + 1);
		json_str(b, e, EVP_EncodeBlock((unsigned char *)e, (unsigned char *)n->s, n->n));
		free(e);
		break;
	}
	case T_MAP:
	case T_LIST:
		put_s(b, n->type == T_MAP ? "{" : "[");
		for (int i = 0; i < n->count; i++) {
			if (i)
				put_s(b, ",");
			if (pretty) {
				put_s(b, "\n");
				for (int d = 0; d <= depth; d++)
					put_s(b, "  ");
			}
			if (n->type == T_MAP) {
				json_str(b, n->keys[i], strlen(n->keys[i]));
				put_s(b, pretty ? ": " : ":");
			}
			json(b, n->items[i], pretty, depth + 1);
		}
		if (pretty && n->count) {
			put_s(b, "\n");
			for (int d = 0; d < depth; d++)
				put_s(b, "  ");
		}
		put_s(b, n->type == T_MAP ? "}" : "]");
		break;
	default: put_s(b, "null");
	}
}

char *node_json(node *n, int pretty)
{
	buf b = { 0 };
	json(&b, n, pretty, 0);
	put(&b, "", 1);
	return (char *)b.d;
}

/* Entry points */
typedef void (*enum_str)(void *ctx, const char *s);
typedef void (*enum_blob)(void *ctx, const void *p, int n);

static int item_info(node *n, uint64_t *type, int *count)
{
	*type = n->type;
	*count = n->type >= T_MAP ? n->count : (int)n->n;
	return OK;
}

static node *container(void *h, int type)
{
	node *n = node_from_handle(h);
	return n && n->type == type ? n : NULL;
}

/* The map's value under key; the keys JSON and prettyJSON give the map's JSON text when unset. */
static int prop(void *h, const char *key, node **v)
{
	node *m = container(h, T_MAP);
	*v = NULL;
	if (!m || !key)
		return fail(InvalidReference, "invalid map handle");
	*v = map_get(m, key);
	if (!*v && (!strcmp(key, "JSON") || !strcmp(key, "prettyJSON"))) {
		char *j = node_json(m, key[0] == 'p');
		free(m->json);
		m->json = j;
		static __thread node tmp;
		tmp = (node) { .type = T_STRING, .refs = 1 << 30, .s = j, .n = strlen(j) };	/* never freed */
		*v = &tmp;
	}
	return *v ? OK : PropertyNotFound;
}

static int indexed(void *h, int index, node **v)
{
	node *l = container(h, T_LIST);
	*v = NULL;
	if (!l)
		return fail(InvalidReference, "invalid list handle");
	*v = list_get(l, index);
	return *v ? OK : PropertyNotFound;
}

/* Copies the string or blob v into data (size bytes, a string with its NUL); NULL data only asks the size. */
static int copy_out(node *v, int type, void *data, int *size)
{
	int need = v->n + (type == T_STRING);
	if (v->type != type)
		return fail(InvalidParameter, "item is of type %d, not %d", v->type, type);
	if (data && *size < need) {
		*size = need;
		return InsufficientBuffer;
	}
	*size = need;
	if (data)
		memcpy(data, v->s, need);
	return OK;
}

int str_out(const char *s, char *out, int *size)
{
	node v = { .type = T_STRING, .s = (char *)s, .n = strlen(s) };
	return copy_out(&v, T_STRING, out, size);
}

static int pointer_out(node *v, int type, const void **data, int *size)
{
	if (v->type != type)
		return fail(InvalidParameter, "item is of type %d, not %d", v->type, type);
	*data = v->s;
	*size = v->n;
	return OK;
}

static int set(void *h, const char *key, node *v)
{
	node *m = container(h, T_MAP);
	int r = OK;
	if (!m || !key || (m->ext_set && (r = m->ext_set(m, key, v)))) {
		node_free(v);
		return r ? r : fail(InvalidReference, "invalid map handle");
	}
	map_set_node(m, key, v);
	return OK;
}

int api3(int r)
{
	return r == CardErrorAccessDenied ? AccessDenied : r == ItemExists ? Rejected : r;
}

__attribute__((weak)) int processor_new(const char *identifier, uint64_t options, node **out)
{
	return fail(NotSupported, "no processor for '%s'", identifier);
}

EXPORT int ePassGetHandle(const char *identifier, uint64_t options, void **out)
{
	node *n = NULL;
	int r = OK;
	if (!identifier)
		return fail(InvalidParameter, "no identifier");
	if (!strcmp(identifier, "Map"))
		n = map_new();
	else if (!strcmp(identifier, "List"))
		n = list_new();
	else
		r = processor_new(identifier, options, &n);
	if (r)
		return r;
	*out = node_handle(n);
	node_free(n);
	return OK;
}

EXPORT int ePassDestroyHandle(void *h)
{
	size_t i = (size_t)h;
	node *n = NULL;
	pthread_mutex_lock(&lock);
	if (i && i <= nhandles) {
		n = handles[i - 1];
		handles[i - 1] = NULL;
	}
	pthread_mutex_unlock(&lock);
	if (!n)
		return fail(InvalidReference, "invalid handle");
	node_free(n);
	return OK;
}

EXPORT int ePassItemGetInfo(void *h, uint64_t *type, int *count)
{
	node *n = node_from_handle(h);
	return n ? item_info(n, type, count) : fail(InvalidReference, "invalid handle");
}

EXPORT int ePassMapGetKeyPointer(void *h, int index, const char **key, int *size)
{
	node *m = container(h, T_MAP);
	if (!m)
		return fail(InvalidReference, "invalid map handle");
	if (index < 0 || index >= m->count)
		return PropertyNotFound;
	*key = m->keys[index];
	*size = strlen(*key);
	return OK;
}

EXPORT int ePassMapGetKey(void *h, int index, char *key, int *size)
{
	const char *k;
	int n, r = ePassMapGetKeyPointer(h, index, &k, &n);
	return r ? r : str_out(k, key, size);
}

EXPORT int ePassMapEnumerateKeys(void *h, enum_str f, void *ctx)
{
	node *m = container(h, T_MAP);
	if (!m)
		return fail(InvalidReference, "invalid map handle");
	for (int i = 0; i < m->count; i++)
		f(ctx, m->keys[i]);
	return OK;
}

EXPORT int ePassMapGetPropertyInfo(void *h, const char *key, uint64_t *type, int *count)
{
	node *v;
	int r = prop(h, key, &v);
	return r ? r : item_info(v, type, count);
}

EXPORT int ePassMapGetPropertyHandle(void *h, const char *key, void **out)
{
	node *v;
	int r = prop(h, key, &v);
	if (!r)
		*out = node_handle(v);
	return r;
}

EXPORT int ePassMapGetPropertyString(void *h, const char *key, char *value, int *size)
{
	node *v;
	int r = prop(h, key, &v);
	return r ? r : copy_out(v, T_STRING, value, size);
}

EXPORT int ePassMapGetPropertyStringPointer(void *h, const char *key, const void **value, int *size)
{
	node *v;
	int r = prop(h, key, &v);
	return r ? r : pointer_out(v, T_STRING, value, size);
}

EXPORT int ePassMapGetPropertyBigInt(void *h, const char *key, int64_t *value)
{
	node *v;
	int r = prop(h, key, &v);
	return r ? r : num(v, value) ? fail(InvalidParameter, "'%s' is not a number", key) : OK;
}

EXPORT int ePassMapGetPropertyInt(void *h, const char *key, int32_t *value)
{
	int64_t l;
	int r = ePassMapGetPropertyBigInt(h, key, &l);
	if (!r)
		*value = (int32_t)l;
	return r;
}

EXPORT int ePassMapGetPropertyDouble(void *h, const char *key, double *value)
{
	node *v;
	int64_t l;
	int r = prop(h, key, &v);
	if (r || v->type == T_DOUBLE) {
		if (!r)
			*value = v->v.d;
		return r;
	}
	r = ePassMapGetPropertyBigInt(h, key, &l);
	if (!r)
		*value = l;
	return r;
}

EXPORT int ePassMapGetPropertyBLOB(void *h, const char *key, uint8_t *data, int *size)
{
	node *v;
	int r = prop(h, key, &v);
	return r ? r : copy_out(v, T_BLOB, data, size);
}

EXPORT int ePassMapGetPropertyBLOBPointer(void *h, const char *key, const void **data, int *size)
{
	node *v;
	int r = prop(h, key, &v);
	return r ? r : pointer_out(v, T_BLOB, data, size);
}

EXPORT int ePassMapSetPropertyItem(void *h, const char *key, void *item)
{
	node *v = item ? node_from_handle(item) : NULL;
	return v ? set(h, key, node_ref(v)) : fail(InvalidReference, "invalid item handle");
}

EXPORT int ePassMapSetPropertyString(void *h, const char *key, const char *value)
{
	return value ? set(h, key, val_str(value)) : fail(InvalidParameter, "no string");
}

EXPORT int ePassMapSetPropertyInt(void *h, const char *key, int32_t value) { return set(h, key, val_int(value)); }
EXPORT int ePassMapSetPropertyBigInt(void *h, const char *key, int64_t value) { return set(h, key, val_bigint(value)); }
EXPORT int ePassMapSetPropertyDouble(void *h, const char *key, double value) { return set(h, key, val_double(value)); }

EXPORT int ePassMapSetPropertyBLOB(void *h, const char *key, const uint8_t *data, int size)
{
	return size < 0 || (!data && size) ? fail(InvalidParameter, "invalid blob") : set(h, key, val_blob(data, size));
}

EXPORT int ePassListGetIndexedInfo(void *h, int index, uint64_t *type, int *count)
{
	node *v;
	int r = indexed(h, index, &v);
	return r ? r : item_info(v, type, count);
}

EXPORT int ePassListGetIndexedHandle(void *h, int index, void **out)
{
	node *v;
	int r = indexed(h, index, &v);
	if (!r)
		*out = node_handle(v);
	return r;
}

EXPORT int ePassListGetIndexedString(void *h, int index, char *value, int *size)
{
	node *v;
	int r = indexed(h, index, &v);
	return r ? r : copy_out(v, T_STRING, value, size);
}

EXPORT int ePassListGetIndexedStringPointer(void *h, int index, const void **value, int *size)
{
	node *v;
	int r = indexed(h, index, &v);
	return r ? r : pointer_out(v, T_STRING, value, size);
}

EXPORT int ePassListGetIndexedBLOB(void *h, int index, uint8_t *data, int *size)
{
	node *v;
	int r = indexed(h, index, &v);
	return r ? r : copy_out(v, T_BLOB, data, size);
}

EXPORT int ePassListGetIndexedBLOBPointer(void *h, int index, const void **data, int *size)
{
	node *v;
	int r = indexed(h, index, &v);
	return r ? r : pointer_out(v, T_BLOB, data, size);
}

EXPORT int ePassListEnumerateIndexedStrings(void *h, enum_str f, void *ctx)
{
	node *l = container(h, T_LIST);
	if (!l)
		return fail(InvalidReference, "invalid list handle");
	for (int i = 0; i < l->count; i++)
		if (l->items[i]->type == T_STRING)
			f(ctx, l->items[i]->s);
	return OK;
}

EXPORT int ePassListEnumerateIndexedBLOBs(void *h, enum_blob f, void *ctx)
{
	node *l = container(h, T_LIST);
	if (!l)
		return fail(InvalidReference, "invalid list handle");
	for (int i = 0; i < l->count; i++)
		if (l->items[i]->type == T_BLOB)
			f(ctx, l->items[i]->s, l->items[i]->n);
	return OK;
}

/* Sets the blob at index; the index just past the end appends. */
EXPORT int ePassListSetIndexedBLOB(void *h, int index, const uint8_t *data, int size)
{
	node *l = container(h, T_LIST);
	if (!l)
		return fail(InvalidReference, "invalid list handle");
	if (index < 0 || index > l->count || size < 0 || (!data && size))
		return fail(InvalidParameter, "invalid index %d or blob", index);
	if (index == l->count)
		list_add_blob(l, data, size);
	else {
		node_free(l->items[index]);
		l->items[index] = val_blob(data, size);
	}
	return OK;
}
