/*
 * Stand-in for the VISA library (visa32.dll / libvisa) that Visa/NativeMethods.cs calls. It is no VISA
 * implementation: it exports just viOpenDefaultRM, viOpen, viClose, viRead, viWrite, viSetAttribute,
 * viGetAttribute, viClear, viFindRsrc, viFindNext and viStatusDesc with the signatures NativeMethods.cs
 * declares, and carries a session's bytes over TCP to the instrument stand-in (stubs/Instrument).
 *
 * Resources: the environment variable VISA_STANDIN_MAP holds entries "NAME=host:port" separated by ';' or
 * newlines (e.g. "GPIB0::7::INSTR=127.0.0.1:5025"), or the path of a file with such lines. Names compare
 * without case. viOpen connects to the mapped host:port; an unmapped or unreachable resource fails with
 * VI_ERROR_RSRC_NFOUND.
 * Messages: END on a write (VI_ATTR_SEND_END_EN, on by default) ends the message with '\n' unless it
 * already ended with one outside a binary block; a read stops at END (the '\n' that ends a reply, bytes of
 * an IEEE 488.2 #<d><len> block are data) with VI_SUCCESS, or at the requested count with
 * VI_SUCCESS_MAX_CNT. viClear drops unread input.
 * Build: gcc -shared -fPIC -O2 -o libvisa32.so visa32.c   (Mono finds it for "visa32.dll").
 */
#include <errno.h>
#include <netdb.h>
#include <poll.h>
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <strings.h>
#include <sys/socket.h>
#include <unistd.h>

#define VI_SUCCESS 0
#define VI_SUCCESS_MAX_CNT 0x3FFF0006
#define VI_WARN_UNKNOWN_STATUS 0x3FFF0085
#define VI_ERROR_INV_OBJECT ((int32_t)0xBFFF000E)
#define VI_ERROR_RSRC_NFOUND ((int32_t)0xBFFF0011)
#define VI_ERROR_TMO ((int32_t)0xBFFF0015)
#define VI_ERROR_NSUP_ATTR ((int32_t)0xBFFF001D)
#define VI_ERROR_IO ((int32_t)0xBFFF003E)
#define VI_ERROR_CONN_LOST ((int32_t)0xBFFF00A6)
#define VI_ATTR_SEND_END_EN 0x3FFF0016u
#define VI_ATTR_TMO_VALUE 0x3FFF001Au

#define MAX_OBJ 256
#define NAME_LEN 256

enum kind { FREE = 0, RM, INSTR, FIND };

/* Finds the '\n' that ends a message: text until '\n', quoted text and #<d><len> block data skipped. */
typedef struct {
    int state;      /* 0 text, 1 after '#', 2 length digits, 3 block data */
    char quote;
    int digits;
    long left;
} scan_t;

typedef struct {
    enum kind kind;
    int fd;
    uint32_t timeout_ms;
    uint32_t send_end;
    scan_t in, out;
    unsigned char buf[4096];
    size_t pos, len;
    char (*found)[NAME_LEN];
    uint32_t nfound, next;
} obj_t;

static obj_t objs[MAX_OBJ];

static int scan(scan_t *s, unsigned char b)
{
    switch (s->state) {
    case 1:
        if (b >= '1' && b <= '9') { s->digits = b - '0'; s->left = 0; s->state = 2; return 0; }
        s->state = 0;
        break;
    case 2:
        s->left = s->left * 10 + (b - '0');
        if (--s->digits == 0) s->state = s->left > 0 ? 3 : 0;
        return 0;
    case 3:
        if (--s->left == 0) s->state = 0;
        return 0;
    }
    if (b == '\n') { s->quote = 0; return 1; }
    if (s->quote) { if (b == s->quote) s->quote = 0; }
    else if (b == '"' || b == '\'') s->quote = (char)b;
    else if (b == '#') s->state = 1;
    return 0;
}

static obj_t *get(uint32_t vi, enum kind k)
{
    if (vi == 0 || vi >= MAX_OBJ || objs[vi].kind != k) return NULL;
    return &objs[vi];
}

static uint32_t alloc(enum kind k)
{
    for (uint32_t i = 1; i < MAX_OBJ; i++)
        if (objs[i].kind == FREE) {
            memset(&objs[i], 0, sizeof(obj_t));
            objs[i].kind = k;
            objs[i].fd = -1;
            return i;
        }
    return 0;
}

/* Reads the map (entries or a file of entries) into *text; returns 0 if none is set. */
static char *load_map(void)
{
    const char *m = getenv("VISA_STANDIN_MAP");
    if (m == NULL || *m == 0) return NULL;
    if (strchr(m, '=') != NULL) return strdup(m);
    FILE *f = fopen(m, "r");
    if (f == NULL) return NULL;
    char *text = calloc(1, 65536);
    size_t n = fread(text, 1, 65535, f);
    text[n] = 0;
    fclose(f);
    return text;
}

static char *trim(char *s)
{
    while (*s == ' ' || *s == '\t' || *s == '\r') s++;
    char *e = s + strlen(s);
    while (e > s && (e[-1] == ' ' || e[-1] == '\t' || e[-1] == '\r')) *--e = 0;
    return s;
}

/* Calls fn(name, target, arg) for each map entry; stops when fn returns nonzero. */
static int each_entry(int (*fn)(const char *, char *, void *), void *arg)
{
    char *text = load_map(), *save = NULL;
    int r = 0;
    if (text == NULL) return 0;
    for (char *e = strtok_r(text, ";\n", &save); e != NULL && r == 0; e = strtok_r(NULL, ";\n", &save)) {
        char *eq = strrchr(e, '=');
        if (eq == NULL) continue;
        *eq = 0;
        r = fn(trim(e), trim(eq + 1), arg);
    }
    free(text);
    return r;
}

struct lookup { const char *name; char target[NAME_LEN]; };

static int find_target(const char *name, char *target, void *arg)
{
    struct lookup *l = arg;
    if (strcasecmp(name, l->name) != 0) return 0;
    snprintf(l->target, sizeof l->target, "%s", target);
    return 1;
}

static int connect_to(char *target)
{
    char *colon = strrchr(target, ':');
    if (colon == NULL) return -1;
    *colon = 0;
    struct addrinfo hints = {0}, *res = NULL;
    hints.ai_socktype = SOCK_STREAM;
    if (getaddrinfo(target, colon + 1, &hints, &res) != 0) return -1;
    int fd = -1;
    for (struct addrinfo *a = res; a != NULL && fd < 0; a = a->ai_next) {
        fd = socket(a->ai_family, a->ai_socktype, a->ai_protocol);
        int r = -1;
        if (fd >= 0)
            while ((r = connect(fd, a->ai_addr, a->ai_addrlen)) != 0 && (errno == EINTR || errno == EALREADY)) { }
        if (r != 0 && errno == EISCONN) r = 0;
        if (fd >= 0 && r != 0) { close(fd); fd = -1; }
    }
    freeaddrinfo(res);
    return fd;
}

int32_t viOpenDefaultRM(uint32_t *vi)
{
    *vi = alloc(RM);
    return *vi ? VI_SUCCESS : VI_ERROR_IO;
}

int32_t viOpen(uint32_t rm, const char *name, uint32_t mode, uint32_t timeout, uint32_t *vi)
{
    (void)mode; (void)timeout;
    *vi = 0;
    if (get(rm, RM) == NULL) return VI_ERROR_INV_OBJECT;
    struct lookup l = { name, "" };
    if (name == NULL || !each_entry(find_target, &l)) return VI_ERROR_RSRC_NFOUND;
    int fd = connect_to(l.target);
    if (fd < 0) return VI_ERROR_RSRC_NFOUND;
    uint32_t id = alloc(INSTR);
    if (id == 0) { close(fd); return VI_ERROR_IO; }
    objs[id].fd = fd;
    objs[id].timeout_ms = 2000;
    objs[id].send_end = 1;
    *vi = id;
    return VI_SUCCESS;
}

int32_t viClose(uint32_t vi)
{
    if (vi == 0 || vi >= MAX_OBJ || objs[vi].kind == FREE) return VI_ERROR_INV_OBJECT;
    if (objs[vi].fd >= 0) close(objs[vi].fd);
    free(objs[vi].found);
    objs[vi].kind = FREE;
    return VI_SUCCESS;
}

static int32_t send_all(int fd, const unsigned char *p, size_t n)
{
    while (n > 0) {
        ssize_t w = send(fd, p, n, MSG_NOSIGNAL);
        if (w < 0) { if (errno == EINTR) continue; return VI_ERROR_CONN_LOST; }
        p += w; n -= (size_t)w;
    }
    return VI_SUCCESS;
}

int32_t viWrite(uint32_t vi, const unsigned char *buf, uint32_t count, uint32_t *ret)
{
    obj_t *o = get(vi, INSTR);
    *ret = 0;
    if (o == NULL) return VI_ERROR_INV_OBJECT;
    int ended = 0;
    for (uint32_t i = 0; i < count; i++) ended = scan(&o->out, buf[i]);
    int32_t st = send_all(o->fd, buf, count);
    if (st != VI_SUCCESS) return st;
    *ret = count;
    if (o->send_end && !ended) {
        memset(&o->out, 0, sizeof o->out);
        st = send_all(o->fd, (const unsigned char *)"\n", 1);
    }
    return st;
}

/* Fills the input buffer; VI_ERROR_TMO when nothing arrives in time. */
static int32_t fill(obj_t *o)
{
    struct pollfd p = { o->fd, POLLIN, 0 };
    int tmo = o->timeout_ms == 0xFFFFFFFFu ? -1 : (int)o->timeout_ms;
    int r;
    while ((r = poll(&p, 1, tmo)) < 0 && errno == EINTR) { }
    if (r == 0) return VI_ERROR_TMO;
    if (r < 0) return VI_ERROR_IO;
    ssize_t n;
    while ((n = recv(o->fd, o->buf, sizeof o->buf, 0)) < 0 && errno == EINTR) { }
    if (n <= 0) return VI_ERROR_CONN_LOST;
    o->pos = 0;
    o->len = (size_t)n;
    return VI_SUCCESS;
}

int32_t viRead(uint32_t vi, unsigned char *buf, uint32_t count, uint32_t *ret)
{
    obj_t *o = get(vi, INSTR);
    *ret = 0;
    if (o == NULL) return VI_ERROR_INV_OBJECT;
    while (*ret < count) {
        if (o->pos == o->len) {
            int32_t st = fill(o);
            if (st != VI_SUCCESS) return st;
        }
        unsigned char b = o->buf[o->pos++];
        buf[(*ret)++] = b;
        if (scan(&o->in, b)) return VI_SUCCESS;
    }
    return VI_SUCCESS_MAX_CNT;
}

int32_t viClear(uint32_t vi)
{
    obj_t *o = get(vi, INSTR);
    if (o == NULL) return VI_ERROR_INV_OBJECT;
    unsigned char junk[4096];
    while (recv(o->fd, junk, sizeof junk, MSG_DONTWAIT) > 0) { }
    o->pos = o->len = 0;
    memset(&o->in, 0, sizeof o->in);
    memset(&o->out, 0, sizeof o->out);
    return VI_SUCCESS;
}

int32_t viSetAttribute(uint32_t vi, uint32_t attr, uint32_t value)
{
    obj_t *o = get(vi, INSTR);
    if (o == NULL) return VI_ERROR_INV_OBJECT;
    if (attr == VI_ATTR_SEND_END_EN) o->send_end = value != 0;
    else if (attr == VI_ATTR_TMO_VALUE) o->timeout_ms = value;
    else return VI_ERROR_NSUP_ATTR;
    return VI_SUCCESS;
}

int32_t viGetAttribute(uint32_t vi, uint32_t attr, uint32_t *value)
{
    obj_t *o = get(vi, INSTR);
    if (o == NULL) return VI_ERROR_INV_OBJECT;
    if (attr == VI_ATTR_SEND_END_EN) *value = o->send_end;
    else if (attr == VI_ATTR_TMO_VALUE) *value = o->timeout_ms;
    else return VI_ERROR_NSUP_ATTR;
    return VI_SUCCESS;
}

/* VISA resource expression: literals (no case), '?' any one character, '*' / '+' repeat the atom before,
   [list] / [^list] one character of (not of) the list. */
static const char *atom_end(const char *p)
{
    if (*p == '[') { const char *q = strchr(p, ']'); return q ? q + 1 : p + strlen(p); }
    return p + 1;
}

static int atom_match(const char *p, const char *e, char c)
{
    if (*p == '?') return 1;
    if (*p == '[') {
        int neg = p[1] == '^', in = 0;
        for (const char *q = p + 1 + neg; q < e - 1; q++) {
            if (q[1] == '-' && q + 2 < e - 1) { in |= c >= q[0] && c <= q[2]; q += 2; }
            else in |= (*q | 32) == (c | 32);
        }
        return in != neg;
    }
    return (*p | 32) == (c | 32);
}

static int rmatch(const char *p, const char *s)
{
    if (*p == 0) return *s == 0;
    const char *e = atom_end(p);
    if (*e == '*' || *e == '+') {
        if (*e == '+') { if (*s == 0 || !atom_match(p, e, *s)) return 0; s++; }
        for (;;) {
            if (rmatch(e + 1, s)) return 1;
            if (*s == 0 || !atom_match(p, e, *s)) return 0;
            s++;
        }
    }
    return *s != 0 && atom_match(p, e, *s) && rmatch(e, s + 1);
}

struct findctx { const char *expr; obj_t *o; };

static int add_found(const char *name, char *target, void *arg)
{
    (void)target;
    struct findctx *f = arg;
    if (rmatch(f->expr, name)) {
        f->o->found = realloc(f->o->found, (f->o->nfound + 1) * sizeof *f->o->found);
        snprintf(f->o->found[f->o->nfound++], NAME_LEN, "%s", name);
    }
    return 0;
}

int32_t viFindRsrc(uint32_t rm, const char *expr, uint32_t *list, uint32_t *count, char *desc)
{
    *list = 0;
    *count = 0;
    if (get(rm, RM) == NULL) return VI_ERROR_INV_OBJECT;
    uint32_t id = alloc(FIND);
    if (id == 0) return VI_ERROR_IO;
    struct findctx f = { expr ? expr : "", &objs[id] };
    each_entry(add_found, &f);
    if (objs[id].nfound == 0) { viClose(id); return VI_ERROR_RSRC_NFOUND; }
    strcpy(desc, objs[id].found[0]);
    objs[id].next = 1;
    *list = id;
    *count = objs[id].nfound;
    return VI_SUCCESS;
}

int32_t viFindNext(uint32_t list, char *desc)
{
    obj_t *o = get(list, FIND);
    if (o == NULL) return VI_ERROR_INV_OBJECT;
    if (o->next >= o->nfound) return VI_ERROR_RSRC_NFOUND;
    strcpy(desc, o->found[o->next++]);
    return VI_SUCCESS;
}

int32_t viStatusDesc(uint32_t vi, int32_t status, char *desc)
{
    (void)vi;
    const char *t;
    int32_t r = VI_SUCCESS;
    switch (status) {
    case VI_SUCCESS: t = "VI_SUCCESS: Operation completed successfully."; break;
    case VI_SUCCESS_MAX_CNT: t = "VI_SUCCESS_MAX_CNT: The number of bytes read is equal to the input count."; break;
    case VI_ERROR_INV_OBJECT: t = "VI_ERROR_INV_OBJECT: The given session or object reference is invalid."; break;
    case VI_ERROR_RSRC_NFOUND: t = "VI_ERROR_RSRC_NFOUND: Insufficient location information or resource not present in the system."; break;
    case VI_ERROR_TMO: t = "VI_ERROR_TMO: Timeout expired before operation completed."; break;
    case VI_ERROR_NSUP_ATTR: t = "VI_ERROR_NSUP_ATTR: The specified attribute is not defined or supported."; break;
    case VI_ERROR_IO: t = "VI_ERROR_IO: Could not perform operation because of I/O error."; break;
    case VI_ERROR_CONN_LOST: t = "VI_ERROR_CONN_LOST: The connection for the given session has been lost."; break;
    default: t = "Unknown status code."; r = VI_WARN_UNKNOWN_STATUS; break;
    }
    strcpy(desc, t);
    return r;
}
