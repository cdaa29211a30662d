/* Stand-in for Windows' kernel32 ini functions (GetPrivateProfileStringW,
 * GetPrivateProfileIntW, WritePrivateProfileStringW), built into libkernel32.so
 * so the project's DllImport("kernel32") calls work under Mono.
 * Strings arrive as UTF-16LE; the file is read and written as UTF-8.
 * errno carries the Win32 error code that Marshal.GetLastWin32Error() reads. */
#include <ctype.h>
#include <errno.h>
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <strings.h>

typedef uint16_t wch;

/* UTF-16 -> newly allocated UTF-8 (NULL gives ""). */
static char *to_utf8(const wch *s)
{
    size_t n = 0, o = 0;
    while (s && s[n]) n++;
    char *r = malloc(n * 3 + 1);
    if (!r) return NULL;
    for (size_t i = 0; i < n; i++) {
        uint32_t c = s[i];
        if (c >= 0xD800 && c < 0xDC00 && i + 1 < n && s[i + 1] >= 0xDC00 && s[i + 1] < 0xE000)
            c = 0x10000 + ((c - 0xD800) << 10) + (s[++i] - 0xDC00u);
        if (c < 0x80) {
            r[o++] = (char)c;
        } else if (c < 0x800) {
            r[o++] = (char)(0xC0 | c >> 6);
            r[o++] = (char)(0x80 | (c & 0x3F));
        } else if (c < 0x10000) {
            r[o++] = (char)(0xE0 | c >> 12);
            r[o++] = (char)(0x80 | (c >> 6 & 0x3F));
            r[o++] = (char)(0x80 | (c & 0x3F));
        } else {
            r[o++] = (char)(0xF0 | c >> 18);
            r[o++] = (char)(0x80 | (c >> 12 & 0x3F));
            r[o++] = (char)(0x80 | (c >> 6 & 0x3F));
            r[o++] = (char)(0x80 | (c & 0x3F));
        }
    }
    r[o] = 0;
    return r;
}

/* UTF-8 -> at most cap UTF-16 units in out (no NUL added); returns units written. */
static int to_utf16(const char *s, wch *out, int cap)
{
    const unsigned char *p = (const unsigned char *)s;
    int o = 0;
    while (*p) {
        uint32_t c = *p++;
        int extra = 0;
        if (c >= 0xC0 && c < 0xF8) {
            extra = c >= 0xF0 ? 3 : c >= 0xE0 ? 2 : 1;
            c &= 0x3Fu >> extra;
        } else if (c >= 0x80) {
            c = 0xFFFD;
        }
        for (; extra > 0; extra--) {
            if ((*p & 0xC0) != 0x80) { c = 0xFFFD; break; }
            c = c << 6 | (*p++ & 0x3Fu);
        }
        if (c >= 0x110000) c = 0xFFFD;
        if (o + (c >= 0x10000 ? 2 : 1) > cap) break;
        if (c >= 0x10000) {
            out[o++] = (wch)(0xD800 + ((c - 0x10000) >> 10));
            out[o++] = (wch)(0xDC00 + ((c - 0x10000) & 0x3FF));
        } else {
            out[o++] = (wch)c;
        }
    }
    return o;
}

/* Whole file as a NUL-terminated string, or NULL (errno from fopen). */
static char *slurp(const char *path)
{
    FILE *f = fopen(path, "rb");
    if (!f) return NULL;
    size_t cap = 4096, n = 0, r;
    char *b = malloc(cap + 1);
    while (b && (r = fread(b + n, 1, cap - n, f)) > 0) {
        n += r;
        if (n == cap) {
            char *nb = realloc(b, cap * 2 + 1);
            if (!nb) { free(b); b = NULL; break; }
            b = nb;
            cap *= 2;
        }
    }
    fclose(f);
    if (b) b[n] = 0;
    return b;
}

static void trim(const char **s, const char **e)
{
    while (*s < *e && isspace((unsigned char)**s)) (*s)++;
    while (*e > *s && isspace((unsigned char)(*e)[-1])) (*e)--;
}

/* Does [s,e) equal name (trimmed), ignoring ASCII case? */
static int same(const char *s, const char *e, const char *name)
{
    const char *ns = name, *ne = name + strlen(name);
    trim(&ns, &ne);
    return e - s == ne - ns && strncasecmp(s, ns, (size_t)(e - s)) == 0;
}

struct hit {
    const char *ls, *le;  /* key line, without its line end */
    const char *vs, *ve;  /* trimmed value */
    const char *ins;      /* after the section's last non-blank line; NULL if no section */
};

/* Looks for key in the first [sec] of buf; returns 1 if found. */
static int scan(const char *buf, const char *sec, const char *key, struct hit *h)
{
    const char *p = buf;
    int in = 0, seen = 0;
    h->ins = NULL;
    if (strncmp(p, "\xEF\xBB\xBF", 3) == 0) p += 3;
    while (*p) {
        const char *nl = strchr(p, '\n'), *next = nl ? nl + 1 : p + strlen(p);
        const char *ls = p, *s = p, *e = nl ? nl : next;
        if (e > s && e[-1] == '\r') e--;
        const char *le = e;
        p = next;
        trim(&s, &e);
        if (s < e && *s == '[') {
            const char *ns = s + 1, *ne = memchr(s, ']', (size_t)(e - s));
            if (!ne) ne = e;
            trim(&ns, &ne);
            in = !seen && same(ns, ne, sec);
            if (in) { seen = 1; h->ins = next; }
            continue;
        }
        if (!in || s == e) continue;
        h->ins = next;
        const char *eq = memchr(s, '=', (size_t)(e - s)), *ke = eq;
        if (!eq) continue;
        trim(&s, &ke);
        if (same(s, ke, key)) {
            h->ls = ls; h->le = le; h->vs = eq + 1; h->ve = e;
            trim(&h->vs, &h->ve);
            return 1;
        }
    }
    return 0;
}

/* The value as a new UTF-8 string, or NULL if the file, section or key is missing. */
static char *lookup(const wch *sec, const wch *key, const wch *path)
{
    char *p8 = to_utf8(path), *s8 = to_utf8(sec), *k8 = to_utf8(key), *buf = NULL, *val = NULL;
    struct hit h;
    if (p8 && s8 && k8 && (buf = slurp(p8)) && scan(buf, s8, k8, &h)) {
        size_t n = (size_t)(h.ve - h.vs);
        if ((val = malloc(n + 1))) { memcpy(val, h.vs, n); val[n] = 0; }
    }
    free(p8); free(s8); free(k8); free(buf);
    return val;
}

int GetPrivateProfileStringW(const wch *sec, const wch *key, const wch *def, wch *ret, int size, const wch *path)
{
    char *val = lookup(sec, key, path);
    int n = 0, err = val ? 0 : 2;  /* ERROR_FILE_NOT_FOUND */
    if (ret && size > 0) {
        if (val) n = to_utf16(val, ret, size - 1);
        else while (def && def[n] && n < size - 1) { ret[n] = def[n]; n++; }
        ret[n] = 0;
    }
    free(val);
    errno = err;
    return n;
}

int GetPrivateProfileIntW(const wch *sec, const wch *key, int def, const wch *path)
{
    char *val = lookup(sec, key, path);
    int r = def, err = val ? 0 : 2;
    if (val && *val) r = (int)strtol(val, NULL, 10);  /* empty value keeps def, as Windows/Wine */
    free(val);
    errno = err;
    return r;
}

int WritePrivateProfileStringW(const wch *sec, const wch *key, const wch *val, const wch *path)
{
    char *p8 = to_utf8(path), *s8 = to_utf8(sec), *k8 = to_utf8(key), *v8 = to_utf8(val), *buf = NULL;
    int err = 8;  /* ERROR_NOT_ENOUGH_MEMORY */
    if (p8 && s8 && k8 && v8 && ((buf = slurp(p8)) || (buf = calloc(1, 1)))) {
        struct hit h;
        int found = scan(buf, s8, k8, &h);
        size_t len = strlen(buf);
        const char *nl = strstr(buf, "\r\n") ? "\r\n" : "\n";
        FILE *f = fopen(p8, "wb");
        if (!f) {
            err = errno == ENOENT || errno == ENOTDIR ? 3 : 5;  /* ERROR_PATH_NOT_FOUND, ERROR_ACCESS_DENIED */
        } else {
            if (found) {
                fwrite(buf, 1, (size_t)(h.ls - buf), f);
                fprintf(f, "%s=%s%s", k8, v8, h.le);
            } else if (h.ins) {
                fwrite(buf, 1, (size_t)(h.ins - buf), f);
                fprintf(f, "%s%s=%s%s%s", h.ins[-1] == '\n' ? "" : nl, k8, v8, nl, h.ins);
            } else {
                fprintf(f, "%s%s[%s]%s%s=%s%s", buf, len && buf[len - 1] != '\n' ? nl : "", s8, nl, k8, v8, nl);
            }
            int bad = ferror(f);
            err = fclose(f) != 0 || bad ? 5 : 0;
        }
    }
    free(p8); free(s8); free(k8); free(v8); free(buf);
    errno = err;
    return err == 0;
}
