/* Stand-in for the maker's native ePass library (ePassApi3Native): the API 3 property tree
 * (maps, lists, values) and its handles, as the other stand-in files build it. Not the maker's code. */
#ifndef TREE_H
#define TREE_H
#include <stddef.h>
#include <stdint.h>

/* Item types of Calrefen.ePass.ItemType. */
enum { T_NONE = 0, T_INT = 1, T_BIGINT = 2, T_DOUBLE = 3, T_STRING = 4, T_BLOB = 5, T_MAP = 16, T_LIST = 17 };
/* API 3 result codes of Calrefen.ePass.Result beyond those in epass.h. */
enum { Rejected = 7, InsufficientBuffer = 8, PropertyNotFound = 9, AccessDenied = 25 };
/* An API 2 result in API 3's numbering: CardErrorAccessDenied is AccessDenied, ItemExists Rejected. */
int api3(int r);

/* A node of the tree, counted by references: its parents and its handles each hold one. */
typedef struct node node;
struct node {
	int type, refs;
	union { int32_t i; int64_t l; double d; } v;
	char *s;		/* string (NUL-terminated) or blob bytes */
	size_t n;		/* their length */
	char **keys;		/* map keys (maps only) */
	node **items;		/* map values / list entries */
	int count, cap;
	char *json;		/* last JSON text asked for */
	void *ext;		/* owner data (e.g. a processor) freed with ext_free */
	void (*ext_free)(void *);
	int (*ext_set)(node *, const char *, node *);	/* owner's take on a value set (before it is) */
};

node *map_new(void);
node *list_new(void);
node *val_int(int32_t i);
node *val_bigint(int64_t l);
node *val_double(double d);
node *val_str(const char *s);
node *val_blob(const void *p, size_t n);
node *node_ref(node *n);
void node_free(node *n);	/* drops one reference */

/* Setters take over the reference of the value given and return it (borrowed). */
node *map_set_node(node *m, const char *key, node *v);
node *map_set_str(node *m, const char *key, const char *s);
node *map_set_int(node *m, const char *key, int32_t i);
node *map_set_bigint(node *m, const char *key, int64_t l);
node *map_set_double(node *m, const char *key, double d);
node *map_set_blob(node *m, const char *key, const void *p, size_t n);
void map_remove(node *m, const char *key);
node *map_get(node *m, const char *key);	/* borrowed, NULL when absent */
node *list_add_node(node *l, node *v);
node *list_add_str(node *l, const char *s);
node *list_add_int(node *l, int32_t i);
node *list_add_blob(node *l, const void *p, size_t n);
node *list_get(node *l, int i);			/* borrowed, NULL when out of range */

/* Handles: each is a new reference to the node; handle 0 is the global settings map. */
void *node_handle(node *n);
node *node_from_handle(void *h);		/* borrowed, NULL for an unknown handle */
node *settings(void);
/* A setting read from the map m (e.g. a processor) or else from the global settings. */
node *setting(node *m, const char *key);
int64_t setting_num(node *m, const char *key, int64_t deft);

/* ePassGetHandle makes maps ("Map") and lists ("List") itself and asks this for any other
 * identifier (a reader, for a processor): a map node whose ext holds the processor. The
 * processor file defines it; the weak default refuses. */
int processor_new(const char *identifier, uint64_t options, node **out);

/* Copies s with its NUL into out (*size bytes); a NULL out only asks the size. */
int str_out(const char *s, char *out, int *size);

/* The tree as JSON text (malloc'd), pretty with indentation and line breaks. */
char *node_json(node *n, int pretty);
#endif
