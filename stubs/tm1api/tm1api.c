/* Stand-in for the TM1 client library (tm1api.dll), built as libtm1api.so. It is not the vendor
 * library: it keeps value pools and an in-memory server model, read from the file named by the
 * TM1API_MODEL environment variable (format in README.md) or made by the calls themselves, and
 * exports only the entry points that TM1APINet calls. */
#include <stdarg.h>
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <strings.h>

typedef void *H;
#define HD(i) ((H)(intptr_t)(i))

/* Value types, object types, property ids, entry and element types, error codes. */
enum { VT_INDEX = 1, VT_REAL, VT_STRING, VT_BOOL, VT_ARRAY, VT_OBJECT, VT_ERROR, VT_POOL, VT_USER };
enum { T_SYSTEM, T_SESSION, T_SERVER, T_USER, T_PASSPORT, T_PROCESS, T_CHORE, T_BLOB, T_SANDBOX,
       T_DIMENSION, T_ELEMENT, T_ATTRIBUTE, T_ATTRVALUE, T_FOLDER, T_ENTRY };
enum { P_NAME = 1, P_CHORES, P_PROCESSES, P_BLOBS, P_SANDBOXES, P_FOLDER, P_ENTRIES, P_ENTRYTYPE,
       P_REFERENCE, P_DIRECTORY, P_BLOBSIZE, P_START, P_FREQUENCY, P_ACTIVE, P_STEPS, P_USING,
       P_ELEMENTS, P_ATTRIBUTES };
enum { E_BLOB = 101, E_CHORE, E_CUBE, E_DIMENSION, E_EXTERNAL, E_FOLDER, E_FOLDERREF, E_PROCESS,
       E_SUBSET, E_VIEW };
enum { TYPE_ELEMENT_SIMPLE = 201, TYPE_ATTRIBUTE_STRING = 211, KONST_MAX = 256 };
enum { ERR_ARGUMENT = 1, ERR_NOT_FOUND, ERR_LOGIN, ERR_ALREADY_CONNECTED, ERR_EXISTS, ERR_IN_USE,
       ERR_REGISTERED };
static const char *entry_types[] = { "blob", "chore", "cube", "dimension", "external", "folder",
                                     "reference", "process", "subset", "view" };

/* A model object. s and s2 hold its text (password, directory, reference, start time, ...),
 * len the blob size, flag the entry, element or attribute type or the chore's active state,
 * val a value in the system pool (chore steps, attribute value), ref the active sandbox. */
typedef struct Obj Obj;
struct Obj { int type, flag, dead, reg, val; char *name, *s, *s2; size_t len; Obj *parent, *ref, **kid; int nkid; };

/* A value. Pools and users list their values in item (creation order), arrays their members. */
typedef struct { int type, pool, dead, n, max; int64_t i; double r; char *s; int *item; Obj *obj; } Val;

static Val **V;
static int nv = 1, sys, konst_ids[KONST_MAX], version = 1108;
static Obj *root, *base, **L;
static int nl, modelled;

/* Grows an array whose capacity is the next power of two above its count. */
static void *grow(void *a, int n, size_t size)
{
    return n && (n & (n - 1)) ? a : realloc(a, (n ? 2 * n : 1) * size);
}

static Val *val(H h)
{
    intptr_t i = (intptr_t)h;
    return i > 0 && i < nv && !V[i]->dead ? V[i] : NULL;
}

static int new_val(int type, int pool)
{
    V = grow(V, nv, sizeof *V);
    V[nv] = calloc(1, sizeof(Val));
    V[nv]->type = type;
    V[nv]->pool = pool;
    return nv++;
}

static void push(int **a, int *n, int x)
{
    *a = grow(*a, *n, sizeof(int));
    (*a)[(*n)++] = x;
}

/* Makes a value in a pool (a user handle is a pool too); 0 when the pool is not valid. */
static int mk(H pool, int type)
{
    Val *p = val(pool);
    if (!p || (p->type != VT_POOL && p->type != VT_USER))
        return 0;
    int i = new_val(type, (intptr_t)pool);
    push(&p->item, &p->n, i);
    return i;
}

static H vint(H pool, int type, int64_t x)
{
    int i = mk(pool, type);
    if (i) V[i]->i = x;
    return HD(i);
}

static H vstr(H pool, const char *s)
{
    int i = mk(pool, VT_STRING);
    if (i) V[i]->s = strdup(s ? s : "");
    return HD(i);
}

static H vobj(H pool, Obj *o)
{
    int i = mk(pool, VT_OBJECT);
    if (i) V[i]->obj = o;
    return HD(i);
}

static H varr(H pool, H *x, uint64_t n)
{
    int i = mk(pool, VT_ARRAY);
    if (i) V[i]->max = (int)n;
    for (uint64_t k = 0; i && x && k < n; k++)
        push(&V[i]->item, &V[i]->n, (intptr_t)x[k]);
    return HD(i);
}

static H err(H pool, int code, const char *format, ...)
{
    char text[512];
    va_list a;
    va_start(a, format);
    vsnprintf(text, sizeof text, format, a);
    va_end(a);
    int i = mk(pool, VT_ERROR);
    if (i) { V[i]->i = code; V[i]->s = strdup(text); }
    return HD(i);
}

static H bool_ok(H pool) { return vint(pool, VT_BOOL, 1); }

/* Copies a value, with the members of an array, into a pool. */
static H dup(H pool, H h)
{
    Val *v = val(h);
    int i = v ? mk(pool, v->type) : 0;
    if (!i) return 0;
    Val *c = V[i];
    c->i = v->i; c->r = v->r; c->obj = v->obj; c->max = v->max;
    c->s = v->s ? strdup(v->s) : NULL;
    for (int k = 0; k < v->n; k++)
        push(&c->item, &c->n, (intptr_t)dup(pool, HD(v->item[k])));
    return HD(i);
}

static Obj *obj(H h)
{
    Val *v = val(h);
    return v && v->type == VT_OBJECT && v->obj && !v->obj->dead ? v->obj : NULL;
}

static Obj *typed(H h, int type)
{
    Obj *o = obj(h);
    return o && o->type == type ? o : NULL;
}

static const char *str(H h)
{
    Val *v = val(h);
    return v && v->type == VT_STRING ? v->s : NULL;
}

static int64_t idx(H h)
{
    Val *v = val(h);
    return v && (v->type == VT_INDEX || v->type == VT_BOOL) ? v->i : 0;
}

/* The user a pool belongs to. */
static Val *owner(H pool)
{
    Val *p = val(pool);
    return p && (p->type == VT_POOL || p->type == VT_USER) ? val(HD(p->pool)) : NULL;
}

static void append(Obj *p, Obj *o)
{
    p->kid = grow(p->kid, p->nkid, sizeof *p->kid);
    p->kid[p->nkid++] = o;
}

/* Registers o under p, before the child "before" when one is given. */
static void add(Obj *p, Obj *o, Obj *before)
{
    int i = p->nkid;
    append(p, o);
    o->parent = p;
    o->reg = 1;
    while (before && i > 0 && p->kid[i - 1] != before)
        i--;
    if (before && i > 0)
    {
        memmove(p->kid + i, p->kid + i - 1, (p->nkid - i) * sizeof *p->kid);
        p->kid[i - 1] = o;
    }
}

/* Takes o out of p's list; true when it was there. */
static int unlist(Obj *p, Obj *o)
{
    for (int i = 0; p && i < p->nkid; i++)
        if (p->kid[i] == o)
        {
            memmove(p->kid + i, p->kid + i + 1, (--p->nkid - i) * sizeof *p->kid);
            return 1;
        }
    return 0;
}

static void drop(Obj *o)
{
    unlist(o->parent, o);
    o->reg = 0;
}

static Obj *new_obj(Obj *parent, int type, const char *name, int reg)
{
    Obj *o = calloc(1, sizeof *o);
    o->type = type;
    o->name = strdup(name ? name : "");
    o->s = o->s2 = "";
    o->parent = parent;
    if (reg) add(parent, o, NULL);
    return o;
}

static Obj *kid(Obj *o, int type, const char *name)
{
    for (int i = 0; o && i < o->nkid; i++)
        if (o->kid[i]->type == type && (!name || !strcasecmp(o->kid[i]->name, name)))
            return o->kid[i];
    return NULL;
}

static Obj *clone(Obj *o, Obj *parent)
{
    Obj *c = malloc(sizeof *c);
    *c = *o;
    c->parent = parent;
    c->reg = 0;
    c->kid = NULL;
    c->nkid = 0;
    for (int i = 0; i < o->nkid; i++)
        add(c, clone(o->kid[i], c), NULL);
    return c;
}

/* The process named by each step of a chore: step i is {index, process name, parameters}. */
static const char *step_process(Obj *chore, int i)
{
    Val *steps = val(HD(chore->val)), *step = steps && i < steps->n ? val(HD(steps->item[i])) : NULL;
    return step && step->n > 1 ? str(HD(step->item[1])) : NULL;
}

static int uses(Obj *chore, const char *process)
{
    for (int i = 0; step_process(chore, i); i++)
        if (!strcasecmp(step_process(chore, i), process))
            return 1;
    return 0;
}

static const char *missing_process(Obj *chore)
{
    for (int i = 0; step_process(chore, i); i++)
        if (!kid(chore->parent, T_PROCESS, step_process(chore, i)))
            return step_process(chore, i);
    return NULL;
}

/* Fills L with the members of list property p of o; -1 when o has no such list. */
static int members(Obj *o, int p)
{
    static const int lists[][3] = {
        { P_CHORES, T_SERVER, T_CHORE }, { P_PROCESSES, T_SERVER, T_PROCESS }, { P_BLOBS, T_SERVER, T_BLOB },
        { P_SANDBOXES, T_SERVER, T_SANDBOX }, { P_ENTRIES, T_FOLDER, T_FOLDER }, { P_ENTRIES, T_FOLDER, T_ENTRY },
        { P_ELEMENTS, T_DIMENSION, T_ELEMENT }, { P_ATTRIBUTES, T_DIMENSION, T_ATTRIBUTE },
        { P_USING, T_PROCESS, T_CHORE } };
    int known = 0;
    if (o && p == P_ATTRIBUTES && o->type == T_ELEMENT)
        o = o->parent;
    Obj *from = o && p == P_USING ? o->parent : o;
    nl = 0;
    for (size_t r = 0; o && r < sizeof lists / sizeof *lists; r++)
        if (lists[r][0] == p && lists[r][1] == o->type)
        {
            known = 1;
            for (int i = 0; from && i < from->nkid; i++)
                if (from->kid[i]->type == lists[r][2] && (p != P_USING || uses(from->kid[i], o->name)))
                {
                    L = grow(L, nl, sizeof *L);
                    L[nl++] = from->kid[i];
                }
        }
    return known ? nl : -1;
}

static Obj *new_server(const char *name)
{
    Obj *s = new_obj(root, T_SERVER, name, 1);
    new_obj(s, T_FOLDER, "Applications", 1);
    return s;
}

static char *copy(const char *s) { return strdup(s ? s : ""); }

/* Reads the model file: one item a line, fields split by '|'; lines after "server" belong to it. */
static void load(const char *path)
{
    FILE *f = path && *path ? fopen(path, "r") : NULL;
    char line[4096];
    Obj *s = NULL, *o;
    while (f && fgets(line, sizeof line, f))
    {
        char *fld[4] = { "", "", "", "" }, *p = line, *item;
        line[strcspn(line, "\r\n")] = 0;
        for (int n = 0; n < 4 && p; n++)
        {
            fld[n] = p;
            if ((p = strchr(p, '|'))) *p++ = 0;
        }
        char *k = fld[0], *a = fld[1], *b = fld[2], *c = fld[3];
        if (!strcmp(k, "version"))
        {
            int major = 0, minor = 0;
            sscanf(a, "%d.%d", &major, &minor);
            version = major * 100 + minor;
        }
        else if (!strcmp(k, "server"))
        {
            s = kid(root, T_SERVER, a) ? kid(root, T_SERVER, a) : new_server(a);
            s->s = copy(b);
            s->s2 = copy(c);
        }
        else if (!s || !*a)
            continue;
        else if (!strcmp(k, "user") || !strcmp(k, "passport"))
        {
            o = new_obj(s, *k == 'u' ? T_USER : T_PASSPORT, a, 1);
            o->s = copy(b);
            o->s2 = copy(c);
        }
        else if (!strcmp(k, "process") || !strcmp(k, "sandbox"))
            new_obj(s, *k == 'p' ? T_PROCESS : T_SANDBOX, a, 1);
        else if (!strcmp(k, "blob"))
        {
            o = new_obj(s, T_BLOB, a, 1);
            o->s = copy(b);
            o->len = strlen(b);
        }
        else if (!strcmp(k, "chore"))
        {
            H steps[64];
            int n = 0;
            o = new_obj(s, T_CHORE, a, 1);
            for (item = strtok(b, ","); item && n < 64; item = strtok(NULL, ","))
            {
                H step[3] = { vint(HD(sys), VT_INDEX, 16), vstr(HD(sys), item), varr(HD(sys), NULL, 0) };
                steps[n++] = varr(HD(sys), step, 3);
            }
            o->val = (intptr_t)varr(HD(sys), steps, n);
        }
        else if (!strcmp(k, "entry"))
        {
            Obj *folder = kid(s, T_FOLDER, NULL);
            int type = E_FOLDER;
            for (int t = 0; t < 10; t++)
                if (!strcasecmp(b, entry_types[t])) type = E_BLOB + t;
            for (char *next; a; a = next)
            {
                if ((next = strchr(a, '/'))) *next++ = 0;
                o = kid(folder, T_FOLDER, a);
                if (!next && type != E_FOLDER)
                {
                    o = new_obj(folder, T_ENTRY, a, 1);
                    o->flag = type;
                    o->s = copy(c);
                }
                else if (!o)
                    o = new_obj(folder, T_FOLDER, a, 1);
                folder = o;
            }
        }
    }
    modelled = f != NULL;
    if (f) fclose(f);
}

static void init(void)
{
    if (sys) return;
    sys = new_val(VT_USER, 0);
    V[sys]->pool = sys;
    root = new_obj(NULL, T_SYSTEM, "", 0);
    base = new_obj(NULL, T_SANDBOX, "Base", 0);
    load(getenv("TM1API_MODEL"));
}

/* A permanent index value: property ids, entry, element and attribute types. */
static H konst(int x)
{
    init();
    if (!konst_ids[x]) konst_ids[x] = (intptr_t)vint(HD(sys), VT_INDEX, x);
    return HD(konst_ids[x]);
}

/* ---- system, users and logins ---- */

void TM1APIInitialize(void) { init(); }
int TM1SystemVersionGet(void) { init(); return version; }

H TM1SystemOpen(void)
{
    init();
    int u = new_val(VT_USER, 0);
    V[u]->pool = u;
    V[u]->obj = new_obj(NULL, T_SESSION, "", 0);
    return HD(u);
}

void TM1ValPoolDestroy(H h)
{
    Val *p = val(h);
    if (!p || (p->type != VT_POOL && p->type != VT_USER)) return;
    for (int k = 0; k < p->n; k++)
    {
        Val *v = V[p->item[k]];
        v->dead = 1;
        free(v->s);
        free(v->item);
        v->s = NULL;
        v->item = NULL;
    }
    free(p->item);
    p->item = NULL;
    p->n = 0;
    p->dead = 1;
}

/* Closing a user ends its logins and frees its pools. */
void TM1SystemClose(H h)
{
    Val *u = val(h);
    if (!u || u->type != VT_USER) return;
    for (int i = 1; i < nv; i++)
        if (V[i]->type == VT_POOL && V[i]->pool == (intptr_t)h) TM1ValPoolDestroy(HD(i));
    u->obj->nkid = 0;
    TM1ValPoolDestroy(h);
}

/* The admin host chooses among the servers; a server without one in the model is on any host. */
void TM1SystemAdminHostSetUTF8(H user, const char *host)
{
    Val *u = val(user);
    if (u && u->type == VT_USER) u->obj->s = copy(host);
}

/* The stand-in talks to no admin server over SSL, so the certificate settings change nothing. */
void TM1SystemSetAdminSSLCertAuthority(H user, const char *file) { (void)user; (void)file; }
void TM1SystemSetAdminSSLCertID(H user, const char *id) { (void)user; (void)id; }

/* Logs in; a server the model file does not list is refused, and without a model file it is made
 * here, with these credentials as its first user. */
static H login(H pool, H hName, H hArgs, int passport)
{
    Val *u = owner(pool), *a = val(hArgs);
    const char *name = str(hName), *arg[3] = { NULL, NULL, NULL };
    for (int i = 0; a && a->type == VT_ARRAY && i < a->n && i < 3; i++)
        arg[i] = str(HD(a->item[i]));
    if (!u || !name || !arg[0] || (!passport && (!arg[1] || !arg[2])))
        return err(pool, ERR_ARGUMENT, "Invalid login arguments");
    Obj *s = kid(root, T_SERVER, name), *who;
    if ((s && *s->s2 && strcasecmp(s->s2, u->obj->s)) || (!s && modelled))
        return err(pool, ERR_NOT_FOUND, "Server %s is not known to admin host %s", name, u->obj->s);
    if (!s)
    {
        s = new_server(name);
        who = new_obj(s, passport ? T_PASSPORT : T_USER, passport ? arg[0] : arg[1], 1);
        who->s = copy(passport ? "" : arg[2]);
        who->s2 = copy(passport ? "" : arg[0]);
    }
    if (passport)
        who = kid(s, T_PASSPORT, arg[0]);
    else
    {
        who = kid(s, T_USER, arg[1]);
        if (who && (strcmp(who->s, arg[2]) || (*who->s2 && strcasecmp(who->s2, arg[0]))))
            who = NULL;
    }
    if (!who)
        return err(pool, ERR_LOGIN, passport ? "CAM passport is not valid for server %s" : "Invalid user name or password for server %s", name);
    if (kid(u->obj, T_SERVER, name))
        return err(pool, ERR_ALREADY_CONNECTED, "Client is already connected to server %s", name);
    append(u->obj, s);
    return vobj(pool, s);
}

H TM1SystemServerConnectWithCAMNamespace(H pool, H hName, H hArgs) { return login(pool, hName, hArgs, 0); }
H TM1SystemServerConnectWithCAMPassport(H pool, H hName, H hArgs) { return login(pool, hName, hArgs, 1); }
uint64_t TM1ErrorSystemServerClientAlreadyConnected(void) { return ERR_ALREADY_CONNECTED; }

/* Ends the user's login to the server; false when there was none. */
H TM1SystemServerDisconnect(H pool, H hServer)
{
    Val *u = owner(pool);
    return vint(pool, VT_BOOL, u && obj(hServer) && unlist(u->obj, obj(hServer)));
}

H TM1SystemServerHandle(H user, const char *name)
{
    Val *u = val(user);
    Obj *s = u && u->type == VT_USER ? kid(u->obj, T_SERVER, name) : NULL;
    return s ? vobj(user, s) : NULL;
}

/* Resolves "tm1://server/blob/name" to the blob. */
H TM1SystemURLHandleGet(H pool, const char *url)
{
    char server[256] = "", name[256] = "";
    sscanf(url ? url : "", "%*[^:]://%255[^/]/blob/%255[^\n]", server, name);
    Obj *b = kid(kid(root, T_SERVER, server), T_BLOB, name);
    return b ? vobj(pool, b) : err(pool, ERR_NOT_FOUND, "Nothing is found at URL %s", url ? url : "");
}

/* ---- values and pools ---- */

H TM1ValPoolCreate(H user)
{
    Val *u = val(user);
    return u && u->type == VT_USER ? HD(new_val(VT_POOL, (intptr_t)user)) : NULL;
}

int TM1ValPoolCount(H pool) { Val *p = val(pool); return p ? p->n : 0; }
H TM1ValPoolGet(H pool, uint32_t i) { Val *p = val(pool); return p && i < (uint32_t)p->n ? HD(p->item[i]) : NULL; }
H TM1ValType(H user, H h) { Val *v = val(h); (void)user; return HD(v ? v->type : 0); }
uint32_t TM1ValTypeError(void) { return VT_ERROR; }
uint32_t TM1ValTypeIndex(void) { return VT_INDEX; }
uint32_t TM1ValTypeReal(void) { return VT_REAL; }
H TM1ValIndex(H pool, int32_t x) { return vint(pool, VT_INDEX, x); }
uint32_t TM1ValIndexGet(H user, H h) { (void)user; return (uint32_t)idx(h); }
H TM1ValBool(H pool, uint16_t b) { return vint(pool, VT_BOOL, b != 0); }
H TM1ValBoolGet(H user, H h) { Val *v = val(h); (void)user; return HD(v && v->type == VT_BOOL ? v->i : 0); }
H TM1ValString(H pool, const char *s, uint32_t max) { (void)max; return vstr(pool, s); }
const char *TM1ValStringGet(H pool, H h) { const char *s = str(h); (void)pool; return s ? s : ""; }
H TM1ValArray(H pool, H *x, uint64_t max) { return varr(pool, x, max); }
int32_t TM1ValArrayMaxSize(H user, H h) { Val *v = val(h); (void)user; return v && v->type == VT_ARRAY ? v->max : 0; }
uint64_t TM1ValErrorCode(H user, H h) { Val *v = val(h); (void)user; return v && v->type == VT_ERROR ? (uint64_t)v->i : 0; }
const char *TM1ValErrorString(H user, H h) { Val *v = val(h); (void)user; return v && v->type == VT_ERROR ? v->s : ""; }

H TM1ValReal(H pool, double r)
{
    int i = mk(pool, VT_REAL);
    if (i) V[i]->r = r;
    return HD(i);
}

double TM1ValRealGet(H user, H h) { Val *v = val(h); (void)user; return v && v->type == VT_REAL ? v->r : 0; }

H TM1ValArrayGet(H user, H h, uint32_t i)
{
    Val *v = val(h);
    (void)user;
    return v && v->type == VT_ARRAY && i >= 1 && i <= (uint32_t)v->n ? HD(v->item[i - 1]) : NULL;
}

/* ---- property ids and type constants ---- */

H TM1ObjectName(void) { return konst(P_NAME); }
H TM1ServerChores(void) { return konst(P_CHORES); }
H TM1ServerProcesses(void) { return konst(P_PROCESSES); }
H TM1ServerBlobs(void) { return konst(P_BLOBS); }
H TM1ServerSandboxes(H pool, H server) { (void)pool; (void)server; return konst(P_SANDBOXES); }
H TM1ServerFolder(void) { return konst(P_FOLDER); }
H TM1ServerDirectories(void) { return konst(P_DIRECTORY); }
H TM1FolderEntries(void) { return konst(P_ENTRIES); }
H TM1EntryType(void) { return konst(P_ENTRYTYPE); }
H TM1EntryReference(void) { return konst(P_REFERENCE); }
H TM1BlobSize(void) { return konst(P_BLOBSIZE); }
H TM1ChoreStartTime(void) { return konst(P_START); }
H TM1ChoreFrequency(void) { return konst(P_FREQUENCY); }
H TM1ChoreActive(void) { return konst(P_ACTIVE); }
H TM1ChoreSteps(void) { return konst(P_STEPS); }
H TM1ProcessChoresUsing(void) { return konst(P_USING); }
H TM1DimensionElements(void) { return konst(P_ELEMENTS); }
H TM1ObjectAttributes(void) { return konst(P_ATTRIBUTES); }
H TM1EntryTypeBlob(void) { return konst(E_BLOB); }
H TM1EntryTypeChore(void) { return konst(E_CHORE); }
H TM1EntryTypeCube(void) { return konst(E_CUBE); }
H TM1EntryTypeDimension(void) { return konst(E_DIMENSION); }
H TM1EntryTypeExternal(void) { return konst(E_EXTERNAL); }
H TM1EntryTypeFolder(void) { return konst(E_FOLDER); }
H TM1EntryTypeFolderReference(void) { return konst(E_FOLDERREF); }
H TM1EntryTypeProcess(void) { return konst(E_PROCESS); }
H TM1EntryTypeSubset(void) { return konst(E_SUBSET); }
H TM1EntryTypeView(void) { return konst(E_VIEW); }
H TM1TypeElementSimple(void) { return konst(TYPE_ELEMENT_SIMPLE); }
H TM1TypeAttributeString(void) { return konst(TYPE_ATTRIBUTE_STRING); }

/* The null object and the base model are permanent object values. */
H TM1ObjectNull(void)
{
    static int id;
    init();
    if (!id) id = (intptr_t)vobj(HD(sys), NULL);
    return HD(id);
}

H TM1BaseModel(void)
{
    static int id;
    init();
    if (!id) id = (intptr_t)vobj(HD(sys), base);
    return HD(id);
}

/* ---- objects: properties, lists, register, delete ---- */

H TM1ObjectPropertyGet(H pool, H h, H prop)
{
    Obj *o = obj(h);
    int p = (int)idx(prop), t = o ? o->type : -1, chore = t == T_CHORE;
    if (p == P_NAME && o) return vstr(pool, o->name);
    if (p == P_DIRECTORY && t == T_SERVER) return vstr(pool, o->s);
    if (p == P_FOLDER && t == T_SERVER) return vobj(pool, kid(o, T_FOLDER, NULL));
    if (p == P_ENTRYTYPE && (t == T_ENTRY || t == T_FOLDER)) return vint(pool, VT_INDEX, t == T_FOLDER ? E_FOLDER : o->flag);
    if (p == P_REFERENCE && (t == T_ENTRY || t == T_FOLDER)) return vstr(pool, o->s);
    if (p == P_BLOBSIZE && t == T_BLOB) return vint(pool, VT_INDEX, (int64_t)o->len);
    if (p == P_START && chore) return vstr(pool, o->s);
    if (p == P_FREQUENCY && chore) return vstr(pool, o->s2);
    if (p == P_ACTIVE && chore) return vint(pool, VT_BOOL, o->flag);
    if (p == P_STEPS && chore) return o->val ? dup(pool, HD(o->val)) : varr(pool, NULL, 0);
    return err(pool, ERR_ARGUMENT, o ? "Property %d is not defined for object %s" : "Property %d of an invalid object", p, o ? o->name : "");
}

/* Sets a chore's start time (kept as its digits, yyyymmddhhmmss), frequency, steps or state. */
H TM1ObjectPropertySet(H pool, H h, H prop, H value)
{
    Obj *o = typed(h, T_CHORE);
    Val *v = val(value);
    int p = (int)idx(prop);
    if (o && v && v->type == VT_STRING && p == P_START)
    {
        char *d = o->s = calloc(strlen(v->s) + 1, 1);
        for (const char *c = v->s; *c; c++)
            if (*c >= '0' && *c <= '9') *d++ = *c;
    }
    else if (o && v && v->type == VT_STRING && p == P_FREQUENCY)
        o->s2 = copy(v->s);
    else if (o && v && v->type == VT_BOOL && p == P_ACTIVE)
        o->flag = (int)v->i;
    else if (o && v && v->type == VT_ARRAY && p == P_STEPS)
        o->val = (intptr_t)dup(HD(sys), value);
    else
        return err(pool, ERR_ARGUMENT, "Property %d cannot be set to this value", p);
    return bool_ok(pool);
}

H TM1ObjectListCountGet(H pool, H h, H prop)
{
    int n = members(obj(h), (int)idx(prop));
    return n < 0 ? err(pool, ERR_ARGUMENT, "Object has no list %d", (int)idx(prop)) : vint(pool, VT_INDEX, n);
}

H TM1ObjectListHandleByIndexGet(H pool, H h, H prop, H index)
{
    int n = members(obj(h), (int)idx(prop));
    int64_t i = idx(index);
    if (n < 0) return err(pool, ERR_ARGUMENT, "Object has no list %d", (int)idx(prop));
    return i >= 1 && i <= n ? vobj(pool, L[i - 1]) : err(pool, ERR_NOT_FOUND, "List index %d is out of range", (int)i);
}

/* Names are matched without regard to case; NULL means not found. */
H TM1ObjectListHandleByNameGet(H pool, H h, H prop, H name)
{
    int n = members(obj(h), (int)idx(prop));
    const char *s = str(name);
    if (n < 0 || !s) return err(pool, ERR_ARGUMENT, "Object has no list %d", (int)idx(prop));
    for (int i = 0; i < n; i++)
        if (!strcasecmp(L[i]->name, s)) return vobj(pool, L[i]);
    return NULL;
}

/* Sandboxes are the private list; the stand-in keeps them with the server. */
H TM1ObjectPrivateListCountGet(H pool, H h, H prop) { return TM1ObjectListCountGet(pool, h, prop); }
H TM1ObjectPrivateListHandleByIndexGet(H pool, H h, H prop, H i) { return TM1ObjectListHandleByIndexGet(pool, h, prop, i); }
H TM1ObjectPrivateListHandleByNameGet(H pool, H h, H prop, H name) { return TM1ObjectListHandleByNameGet(pool, h, prop, name); }

/* Registers a new chore or dimension on its server under a name no other of its kind has. */
H TM1ObjectRegister(H pool, H hParent, H h, H hName)
{
    Obj *p = obj(hParent), *o = obj(h);
    const char *name = str(hName);
    if (!p || !o || !name || !*name) return err(pool, ERR_ARGUMENT, "Invalid object or name to register");
    if (o->reg) return err(pool, ERR_REGISTERED, "Object %s is already registered", o->name);
    if (kid(p, o->type, name)) return err(pool, ERR_EXISTS, "An object named %s already exists", name);
    o->parent = p;
    if (o->type == T_CHORE && missing_process(o))
        return err(pool, ERR_NOT_FOUND, "Process %s of chore %s not found", missing_process(o), name);
    o->name = copy(name);
    add(p, o, NULL);
    return vobj(pool, o);
}

H TM1ObjectDelete(H pool, H h)
{
    Obj *o = obj(h);
    if (!o || !o->reg) return err(pool, ERR_ARGUMENT, "Only registered objects can be deleted");
    if (o->type == T_PROCESS && members(o, P_USING) > 0)
        return err(pool, ERR_IN_USE, "Process %s is used by chore %s", o->name, L[0]->name);
    drop(o);
    o->dead = 1;
    return bool_ok(pool);
}

/* Destroys a sandbox or an object never registered. */
H TM1ObjectDestroy(H pool, H h)
{
    Obj *o = obj(h);
    if (!o || (o->reg && o->type != T_SANDBOX) || o == base)
        return err(pool, ERR_REGISTERED, "Object cannot be destroyed");
    if (o->parent && o->parent->ref == o) o->parent->ref = NULL;
    drop(o);
    o->dead = 1;
    return bool_ok(pool);
}

H TM1ObjectDuplicate(H pool, H h)
{
    Obj *o = obj(h);
    return o ? vobj(pool, clone(o, o->parent)) : err(pool, ERR_ARGUMENT, "Invalid object to duplicate");
}

/* ---- chores, blobs ---- */

H TM1ChoreCreateEmpty(H pool, H server, H hName)
{
    Obj *s = typed(server, T_SERVER);
    return s ? vobj(pool, new_obj(s, T_CHORE, str(hName), 0)) : err(pool, ERR_ARGUMENT, "Invalid server");
}

/* Runs no process: checks that the chore and each process it names exist. */
H TM1ChoreExecute(H pool, H h)
{
    Obj *c = typed(h, T_CHORE);
    if (!c || !c->reg) return err(pool, ERR_NOT_FOUND, "Chore not found");
    if (missing_process(c)) return err(pool, ERR_NOT_FOUND, "Process %s of chore %s not found", missing_process(c), c->name);
    return bool_ok(pool);
}

H TM1BlobCreate(H pool, H server, H hName)
{
    Obj *s = typed(server, T_SERVER);
    const char *name = str(hName);
    if (!s || !name || !*name) return err(pool, ERR_ARGUMENT, "Invalid server or blob name");
    if (kid(s, T_BLOB, name)) return err(pool, ERR_EXISTS, "Blob %s already exists", name);
    return vobj(pool, new_obj(s, T_BLOB, name, 1));
}

H TM1BlobOpen(H pool, H h) { return typed(h, T_BLOB) ? h : err(pool, ERR_ARGUMENT, "Not a blob"); }
int TM1BlobClose(H pool, H h) { (void)pool; return typed(h, T_BLOB) != NULL; }

int TM1BlobGet(H pool, H h, int at, int n, char *buf)
{
    Obj *b = typed(h, T_BLOB);
    (void)pool;
    if (!b || at < 0 || (size_t)at >= b->len || n <= 0) return 0;
    if ((size_t)(at + n) > b->len) n = (int)(b->len - at);
    memcpy(buf, b->s + at, n);
    return n;
}

/* Writes n bytes at offset at; a blob too short grows, any gap before at filled with zeros. */
int TM1BlobPut(H pool, H h, int at, int n, const char *buf)
{
    Obj *b = typed(h, T_BLOB);
    (void)pool;
    if (!b || at < 0 || n <= 0) return 0;
    if ((size_t)(at + n) > b->len)
    {
        char *s = calloc(at + n + 1, 1);
        memcpy(s, b->s, b->len);
        b->s = s;
        b->len = at + n;
    }
    memcpy(b->s + at, buf, n);
    return n;
}

/* ---- sandboxes ---- */

static Obj *sandbox(H h)
{
    Obj *o = typed(h, T_SANDBOX);
    return o && o->reg ? o : NULL;
}

H TM1ServerSandboxCreate(H pool, H server, H hName)
{
    Obj *s = typed(server, T_SERVER);
    const char *name = str(hName);
    if (!s || !name || !*name) return err(pool, ERR_ARGUMENT, "Invalid server or sandbox name");
    if (kid(s, T_SANDBOX, name)) return err(pool, ERR_EXISTS, "Sandbox %s already exists", name);
    return vobj(pool, new_obj(s, T_SANDBOX, name, 1));
}

H TM1ServerSandboxClone(H pool, H from, H hName)
{
    Obj *b = sandbox(from);
    return b ? TM1ServerSandboxCreate(pool, vobj(pool, b->parent), hName) : err(pool, ERR_NOT_FOUND, "Sandbox to clone not found");
}

H TM1ServerActiveSandboxGet(H pool, H server)
{
    Obj *s = typed(server, T_SERVER);
    return s ? vobj(pool, s->ref ? s->ref : base) : err(pool, ERR_ARGUMENT, "Invalid server");
}

H TM1ServerActiveSandboxSet(H pool, H server, H h)
{
    Obj *s = typed(server, T_SERVER), *b = obj(h);
    if (!s || (b != base && (!sandbox(h) || b->parent != s))) return err(pool, ERR_ARGUMENT, "Invalid server or sandbox");
    s->ref = b == base ? NULL : b;
    return bool_ok(pool);
}

/* Merges one sandbox into another or into the base model; the merged one is removed. */
H TM1ServerSandboxMerge(H pool, H from, H into, H option)
{
    Obj *f = sandbox(from), *t = obj(into);
    (void)option;
    if (!f || t == f || (t != base && (!sandbox(into) || t->parent != f->parent)))
        return err(pool, ERR_NOT_FOUND, "Sandbox to merge not found");
    if (f->parent->ref == f) f->parent->ref = t == base ? NULL : t;
    drop(f);
    f->dead = 1;
    return bool_ok(pool);
}

H TM1ServerSandboxDiscardAllChanges(H pool, H h)
{
    return sandbox(h) ? bool_ok(pool) : err(pool, ERR_NOT_FOUND, "Sandbox not found");
}

/* ---- dimensions and attributes ---- */

H TM1DimensionCreateEmpty(H pool, H server)
{
    Obj *s = typed(server, T_SERVER);
    return s ? vobj(pool, new_obj(s, T_DIMENSION, "", 0)) : err(pool, ERR_ARGUMENT, "Invalid server");
}

/* Elements go into a dimension not registered yet; registered ones change through an update. */
H TM1DimensionElementInsert(H pool, H h, H before, H hName, H type)
{
    Obj *d = typed(h, T_DIMENSION), *e;
    const char *name = str(hName);
    if (!d || !name || !*name) return err(pool, ERR_ARGUMENT, "Invalid dimension or element name");
    if (d->reg) return err(pool, ERR_REGISTERED, "Dimension %s is registered: change a duplicate and update it", d->name);
    if (kid(d, T_ELEMENT, name)) return err(pool, ERR_EXISTS, "Element %s already exists", name);
    add(d, e = new_obj(d, T_ELEMENT, name, 0), obj(before));
    e->flag = (int)idx(type);
    return vobj(pool, e);
}

H TM1DimensionCheck(H pool, H h)
{
    Obj *d = typed(h, T_DIMENSION);
    return d ? vint(pool, VT_BOOL, kid(d, T_ELEMENT, NULL) != NULL) : err(pool, ERR_ARGUMENT, "Not a dimension");
}

/* Gives a registered dimension the elements and attributes of an edited copy. */
H TM1DimensionUpdate(H pool, H hOld, H hNew)
{
    Obj *o = typed(hOld, T_DIMENSION), *n = typed(hNew, T_DIMENSION);
    if (!o || !n || !o->reg || n->reg || !kid(n, T_ELEMENT, NULL)) return err(pool, ERR_ARGUMENT, "Invalid dimensions to update");
    for (int i = 0; i < n->nkid; i++)
        n->kid[i]->parent = o;
    o->kid = n->kid;
    o->nkid = n->nkid;
    n->kid = NULL;
    n->nkid = 0;
    n->dead = 1;
    return vobj(pool, o);
}

/* The attributes of an element are its dimension's. */
static Obj *attribute(H hObject, H hAttribute)
{
    Obj *o = obj(hObject), *a = typed(hAttribute, T_ATTRIBUTE);
    return o && a && a->parent == (o->type == T_ELEMENT ? o->parent : o) ? a : NULL;
}

H TM1ObjectAttributeInsert(H pool, H h, H before, H hName, H type)
{
    Obj *d = typed(h, T_DIMENSION), *a;
    const char *name = str(hName);
    if (!d || !name || !*name) return err(pool, ERR_ARGUMENT, "Invalid object or attribute name");
    if (kid(d, T_ATTRIBUTE, name)) return err(pool, ERR_EXISTS, "Attribute %s already exists", name);
    add(d, a = new_obj(d, T_ATTRIBUTE, name, 0), obj(before));
    a->flag = (int)idx(type);
    return vobj(pool, a);
}

H TM1ObjectAttributeValueSet(H pool, H h, H hAttribute, H value)
{
    Obj *o = obj(h), *a = attribute(h, hAttribute), *v;
    Val *x = val(value);
    if (!a || !x || x->type != (a->flag == TYPE_ATTRIBUTE_STRING ? VT_STRING : VT_REAL))
        return err(pool, ERR_ARGUMENT, "Invalid attribute or value");
    if (!(v = kid(o, T_ATTRVALUE, a->name))) v = new_obj(o, T_ATTRVALUE, a->name, 1);
    v->val = (intptr_t)dup(HD(sys), value);
    return bool_ok(pool);
}

H TM1ObjectAttributeValueGet(H pool, H h, H hAttribute)
{
    Obj *a = attribute(h, hAttribute), *v = a ? kid(obj(h), T_ATTRVALUE, a->name) : NULL;
    if (!a) return err(pool, ERR_ARGUMENT, "Invalid attribute");
    return v ? dup(pool, HD(v->val)) : a->flag == TYPE_ATTRIBUTE_STRING ? vstr(pool, "") : TM1ValReal(pool, 0);
}

H TM1ObjectAttributeDelete(H pool, H h, H hAttribute)
{
    Obj *a = attribute(h, hAttribute), *d = a ? a->parent : NULL, *v;
    if (!a) return err(pool, ERR_ARGUMENT, "Invalid attribute");
    for (int i = 0; i < d->nkid; i++)
        if ((v = kid(d->kid[i], T_ATTRVALUE, a->name))) drop(v);
    drop(a);
    a->dead = 1;
    return bool_ok(pool);
}
