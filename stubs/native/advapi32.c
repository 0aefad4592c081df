/* Stand-in for Windows' advapi32 registry calls, for Mono's DllImport("Advapi32.dll") and
   DllImport("advapi32.dll") on Linux. Keys and values live in the folder store that Mono's
   Microsoft.Win32.Registry uses: one folder per key, names lower-cased, values in values.xml. */
#include <ctype.h>
#include <dirent.h>
#include <errno.h>
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <sys/stat.h>
#include <unistd.h>

#define ERROR_SUCCESS 0
#define ERROR_FILE_NOT_FOUND 2
#define ERROR_ACCESS_DENIED 5
#define ERROR_MORE_DATA 234
#define REG_SZ 1
#define REG_EXPAND_SZ 2
#define REG_BINARY 3
#define REG_DWORD 4
#define REG_MULTI_SZ 7
#define REG_QWORD 11

struct key { char path[4096]; };

struct value { char *name; char *type; char *data; int length; };
struct values { struct value *items; int count; };

/* The folder of a predefined key (HKEY_CURRENT_USER, HKEY_LOCAL_MACHINE, HKEY_USERS) or an open one. */
static int key_path(uintptr_t handle, char *out, size_t size)
{
    uint32_t low = (uint32_t)handle;
    const char *store = getenv("MONO_REGISTRY_PATH");
    if (store == NULL) store = "/etc/mono/registry";
    if ((handle >> 32 == 0 || handle >> 32 == 0xFFFFFFFFu) && low >= 0x80000000u && low <= 0x80000006u) {
        switch (low) {
        case 0x80000001u: snprintf(out, size, "%s/.mono/registry/CurrentUser", getenv("HOME") ? getenv("HOME") : ""); return 1;
        case 0x80000002u: snprintf(out, size, "%s/LocalMachine", store); return 1;
        case 0x80000003u: snprintf(out, size, "%s/Users", store); return 1;
        default: return 0;
        }
    }
    snprintf(out, size, "%s", ((struct key *)handle)->path);
    return 1;
}

/* Appends the sub key, lower-cased, one folder per name; a leading or trailing backslash is dropped. */
static void join(char *path, size_t size, const char *sub)
{
    size_t n = strlen(path);
    int start = 1;
    for (; sub != NULL && *sub && n + 2 < size; sub++) {
        if (*sub == '\\') { start = 1; continue; }
        if (start) { path[n++] = '/'; start = 0; }
        path[n++] = (char)tolower((unsigned char)*sub);
    }
    path[n] = 0;
}

static char *utf16_to_utf8(const uint16_t *s)
{
    size_t n = 0, i = 0;
    char *out;
    while (s != NULL && s[n]) n++;
    out = malloc(n * 3 + 1);
    for (size_t k = 0; k < n; k++) {
        uint16_t c = s[k];
        if (c < 0x80) out[i++] = (char)c;
        else if (c < 0x800) { out[i++] = (char)(0xC0 | c >> 6); out[i++] = (char)(0x80 | (c & 0x3F)); }
        else { out[i++] = (char)(0xE0 | c >> 12); out[i++] = (char)(0x80 | ((c >> 6) & 0x3F)); out[i++] = (char)(0x80 | (c & 0x3F)); }
    }
    out[i] = 0;
    return out;
}

/* UTF-8 to UTF-16 with its terminator; returns the byte count. */
static int utf8_to_utf16(const char *s, int length, uint16_t *out)
{
    int n = 0;
    for (int i = 0; i < length;) {
        unsigned char c = (unsigned char)s[i];
        if (c < 0x80) { out[n++] = c; i++; }
        else if (c < 0xE0) { out[n++] = (uint16_t)((c & 0x1F) << 6 | (s[i + 1] & 0x3F)); i += 2; }
        else { out[n++] = (uint16_t)((c & 0x0F) << 12 | (s[i + 1] & 0x3F) << 6 | (s[i + 2] & 0x3F)); i += 3; }
    }
    out[n++] = 0;
    return n * 2;
}

static char *unescape(const char *s, size_t n, int *length)
{
    char *out = malloc(n + 1);
    int i = 0;
    static const char *names[] = { "&amp;", "&lt;", "&gt;", "&quot;", "&apos;" };
    static const char chars[] = "&<>\"'";
    for (size_t k = 0; k < n;) {
        int matched = 0;
        for (int e = 0; e < 5 && s[k] == '&'; e++) {
            size_t len = strlen(names[e]);
            if (k + len <= n && strncmp(s + k, names[e], len) == 0) { out[i++] = chars[e]; k += len; matched = 1; break; }
        }
        if (!matched) out[i++] = s[k++];
    }
    out[i] = 0;
    if (length) *length = i;
    return out;
}

static char *attribute(const char *tag, const char *end, const char *name)
{
    char pattern[32];
    const char *p, *q;
    snprintf(pattern, sizeof pattern, "%s=\"", name);
    p = strstr(tag, pattern);
    if (p == NULL || p > end) return strdup("");
    p += strlen(pattern);
    q = strchr(p, '"');
    return unescape(p, (size_t)(q - p), NULL);
}

static void load(const char *dir, struct values *vals)
{
    char file[4200];
    FILE *f;
    long size;
    char *text, *p;
    vals->items = NULL;
    vals->count = 0;
    snprintf(file, sizeof file, "%s/values.xml", dir);
    if ((f = fopen(file, "rb")) == NULL) return;
    fseek(f, 0, SEEK_END);
    size = ftell(f);
    rewind(f);
    text = calloc(1, (size_t)size + 1);
    if (fread(text, 1, (size_t)size, f) != (size_t)size) size = 0;
    fclose(f);
    for (p = strstr(text, "<value "); p != NULL; p = strstr(p, "<value ")) {
        char *close = strchr(p, '>');
        struct value v;
        v.name = attribute(p, close, "name");
        v.type = attribute(p, close, "type");
        if (close[-1] == '/') { v.data = strdup(""); v.length = 0; p = close; }
        else {
            char *end = strstr(close, "</value>");
            if (strcmp(v.type, "string-array") == 0) {
                /* Items joined with their terminators, as REG_MULTI_SZ holds them. */
                char *q = close;
                v.data = malloc((size_t)(end - close) + 1);
                v.length = 0;
                while ((q = strstr(q, "<string")) != NULL && q < end) {
                    char *gt = strchr(q, '>'), *item;
                    int len = 0;
                    if (gt[-1] != '/') {
                        char *stop = strstr(gt, "</string>");
                        item = unescape(gt + 1, (size_t)(stop - gt - 1), &len);
                        memcpy(v.data + v.length, item, (size_t)len);
                        free(item);
                    }
                    v.length += len;
                    v.data[v.length++] = 0;
                    q = gt;
                }
            }
            else v.data = unescape(close + 1, (size_t)(end - close - 1), &v.length);
            p = end;
        }
        vals->items = realloc(vals->items, sizeof(struct value) * (size_t)(vals->count + 1));
        vals->items[vals->count++] = v;
    }
    free(text);
}

static void put_escaped(FILE *f, const char *s, int n)
{
    for (int i = 0; i < n; i++) {
        switch (s[i]) {
        case '&': fputs("&amp;", f); break;
        case '<': fputs("&lt;", f); break;
        case '>': fputs("&gt;", f); break;
        case '"': fputs("&quot;", f); break;
        default: fputc(s[i], f);
        }
    }
}

static int save(const char *dir, struct values *vals)
{
    char file[4200];
    FILE *f;
    snprintf(file, sizeof file, "%s/values.xml", dir);
    if ((f = fopen(file, "wb")) == NULL) return ERROR_ACCESS_DENIED;
    fputs("<values>\n", f);
    for (int i = 0; i < vals->count; i++) {
        struct value *v = &vals->items[i];
        fputs("<value name=\"", f);
        put_escaped(f, v->name, (int)strlen(v->name));
        fprintf(f, "\"\ntype=\"%s\">", v->type);
        if (strcmp(v->type, "string-array") == 0) {
            fputc('\n', f);
            for (int k = 0; k < v->length; k += (int)strlen(v->data + k) + 1) {
                fputs("<string>", f);
                put_escaped(f, v->data + k, (int)strlen(v->data + k));
                fputs("</string>\n", f);
            }
        }
        else put_escaped(f, v->data, v->length);
        fputs("</value>\n", f);
    }
    fputs("</values>\n", f);
    fclose(f);
    return ERROR_SUCCESS;
}

static void release(struct values *vals)
{
    for (int i = 0; i < vals->count; i++) {
        free(vals->items[i].name);
        free(vals->items[i].type);
        free(vals->items[i].data);
    }
    free(vals->items);
}

static struct value *find(struct values *vals, const char *name)
{
    for (int i = 0; i < vals->count; i++)
        if (strcasecmp(vals->items[i].name, name) == 0) return &vals->items[i];
    return NULL;
}

static int is_dir(const char *path)
{
    struct stat st;
    return stat(path, &st) == 0 && S_ISDIR(st.st_mode);
}

static int open_key(uintptr_t parent, const char *sub, int create, void **result, int *disposition)
{
    struct key *k;
    if (sub != NULL && strstr(sub, "\\\\") != NULL) return ERROR_FILE_NOT_FOUND; /* an empty key name, as Windows refuses it */
    k = malloc(sizeof *k);
    if (!key_path(parent, k->path, sizeof k->path)) { free(k); return ERROR_FILE_NOT_FOUND; }
    join(k->path, sizeof k->path, sub);
    if (!is_dir(k->path)) {
        if (!create) { free(k); return ERROR_FILE_NOT_FOUND; }
        for (char *p = k->path + 1; ; p++) {
            if (*p == '/' || *p == 0) {
                char c = *p;
                *p = 0;
                mkdir(k->path, 0755);
                *p = c;
                if (c == 0) break;
            }
        }
        if (disposition) *disposition = 1;
    }
    else if (disposition) *disposition = 2;
    *result = k;
    return ERROR_SUCCESS;
}

int RegOpenKeyEx(void *key, const uint16_t *sub_key, int options, int sam, void **result)
{
    char *sub = utf16_to_utf8(sub_key);
    int err = open_key((uintptr_t)key, sub, 0, result, NULL);
    free(sub);
    return err;
}

int RegCreateKeyEx(int hive, const char *sub_key, int reserved, const char *cls, int options, int sam,
                   void *security, void **result, int *disposition)
{
    return open_key((uint32_t)hive, sub_key, 1, result, disposition);
}

int RegCloseKey(void *key)
{
    uintptr_t h = (uintptr_t)key;
    if (h >> 32 != 0 && h >> 32 != 0xFFFFFFFFu) free(key);
    return ERROR_SUCCESS;
}

int RegQueryValueEx(void *key, const uint16_t *value_name, void *reserved, int *type, unsigned char *data, int *size)
{
    char dir[4096];
    struct values vals;
    struct value *v;
    char *name = utf16_to_utf8(value_name);
    unsigned char *bytes = NULL;
    int length = 0, kind = 0, err = ERROR_SUCCESS;
    key_path((uintptr_t)key, dir, sizeof dir);
    load(dir, &vals);
    v = find(&vals, name);
    free(name);
    if (v == NULL) { release(&vals); return ERROR_FILE_NOT_FOUND; }
    if (strcmp(v->type, "int") == 0) {
        int32_t n = (int32_t)strtol(v->data, NULL, 10);
        kind = REG_DWORD; length = 4; bytes = malloc(4); memcpy(bytes, &n, 4);
    } else if (strcmp(v->type, "qword") == 0) {
        int64_t n = strtoll(v->data, NULL, 10);
        kind = REG_QWORD; length = 8; bytes = malloc(8); memcpy(bytes, &n, 8);
    } else if (strcmp(v->type, "bytearray") == 0) {
        static const char *alphabet = "ABCDEFGHIJKLMNOPQRSTUVWXYZabcdefghijklmnopqrstuvwxyz0123456789+/";
        unsigned bits = 0, count = 0;
        kind = REG_BINARY; bytes = malloc((size_t)v->length + 1);
        for (const char *c = v->data; *c && *c != '='; c++) {
            const char *at = strchr(alphabet, *c);
            if (at == NULL) continue;
            bits = bits << 6 | (unsigned)(at - alphabet);
            if ((count += 6) >= 8) { count -= 8; bytes[length++] = (unsigned char)(bits >> count); }
        }
    } else if (strcmp(v->type, "string-array") == 0) {
        kind = REG_MULTI_SZ;
        bytes = malloc((size_t)v->length * 2 + 4);
        for (int k = 0; k < v->length; k += (int)strlen(v->data + k) + 1)
            length += utf8_to_utf16(v->data + k, (int)strlen(v->data + k), (uint16_t *)(bytes + length));
        bytes[length++] = 0;
        bytes[length++] = 0;
    } else {
        kind = strcmp(v->type, "expand") == 0 ? REG_EXPAND_SZ : REG_SZ;
        bytes = malloc((size_t)v->length * 2 + 2);
        length = utf8_to_utf16(v->data, v->length, (uint16_t *)bytes);
    }
    if (type) *type = kind;
    if (data != NULL && *size >= length) memcpy(data, bytes, (size_t)length);
    else if (data != NULL) err = ERROR_MORE_DATA;
    *size = length;
    free(bytes);
    release(&vals);
    return err;
}

int RegSetValueEx(void *key, const char *value_name, int reserved, int type, const unsigned char *data, int size)
{
    char dir[4096], number[32];
    struct values vals;
    struct value *v;
    const char *kind, *text = number;
    int length, err;
    key_path((uintptr_t)key, dir, sizeof dir);
    if (type == REG_SZ || type == REG_EXPAND_SZ) {
        kind = type == REG_SZ ? "string" : "expand";
        text = (const char *)data;
        length = (int)strnlen(text, (size_t)size);
    } else if (type == REG_DWORD) {
        kind = "int";
        length = snprintf(number, sizeof number, "%d", *(const int32_t *)data);
    } else if (type == REG_QWORD) {
        kind = "qword";
        length = snprintf(number, sizeof number, "%lld", (long long)*(const int64_t *)data);
    } else {
        kind = "bytearray";
        text = "";
        length = 0;
    }
    load(dir, &vals);
    if ((v = find(&vals, value_name)) == NULL) {
        vals.items = realloc(vals.items, sizeof(struct value) * (size_t)(vals.count + 1));
        v = &vals.items[vals.count++];
        v->name = strdup(value_name);
    } else {
        free(v->type);
        free(v->data);
    }
    v->type = strdup(kind);
    v->data = strndup(text, (size_t)length);
    v->length = length;
    err = save(dir, &vals);
    release(&vals);
    return err;
}

/* Removes a key that has no subkeys. */
int RegDeleteKey(void *key, const char *sub_key)
{
    char path[4096], file[4200];
    DIR *d;
    struct dirent *e;
    if (!key_path((uintptr_t)key, path, sizeof path)) return ERROR_FILE_NOT_FOUND;
    join(path, sizeof path, sub_key);
    if ((d = opendir(path)) == NULL) return ERROR_FILE_NOT_FOUND;
    while ((e = readdir(d)) != NULL) {
        snprintf(file, sizeof file, "%s/%s", path, e->d_name);
        if (e->d_name[0] != '.' && is_dir(file)) { closedir(d); return ERROR_ACCESS_DENIED; }
    }
    closedir(d);
    snprintf(file, sizeof file, "%s/values.xml", path);
    unlink(file);
    return rmdir(path) == 0 ? ERROR_SUCCESS : ERROR_ACCESS_DENIED;
}
