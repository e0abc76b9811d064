/* Stand-in for the Windows DLLs the project P/Invokes (ntdll, kernel32, user32, netapi32, shlwapi),
 * mapped to this library by Mono's dllmap in SetupBusiness.ProcessHelper.exe.config and
 * SetupBusiness.Core.dll.config. Processes and parents come from /proc, INI files are read for
 * real, shares are recorded in a file; window focus and drag have no Linux counterpart and
 * report success. Strings are UTF-16 as Windows passes them. */
#include <ctype.h>
#include <dirent.h>
#include <stddef.h>
#include <errno.h>
#include <pthread.h>
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <strings.h>
#include <sys/stat.h>
#include <unistd.h>

typedef uint16_t wch;

/* UTF-16 to UTF-8 (malloc'd), with '\' turned into '/' when slashes is set. */
static char *to_utf8(const wch *s, int slashes)
{
    size_t n = 0;
    while (s[n]) n++;
    char *o = malloc(n * 3 + 1), *p = o;
    for (size_t i = 0; i < n; i++) {
        uint32_t c = s[i];
        if (c >= 0xD800 && c < 0xDC00 && s[i + 1] >= 0xDC00 && s[i + 1] < 0xE000)
            c = 0x10000 + ((c - 0xD800) << 10) + (s[++i] - 0xDC00);
        if (c == '\\' && slashes) c = '/';
        if (c < 0x80) *p++ = c;
        else if (c < 0x800) { *p++ = 0xC0 | c >> 6; *p++ = 0x80 | (c & 63); }
        else if (c < 0x10000) { *p++ = 0xE0 | c >> 12; *p++ = 0x80 | (c >> 6 & 63); *p++ = 0x80 | (c & 63); }
        else { *p++ = 0xF0 | c >> 18; *p++ = 0x80 | (c >> 12 & 63); *p++ = 0x80 | (c >> 6 & 63); *p++ = 0x80 | (c & 63); }
    }
    *p = 0;
    return o;
}

/* UTF-8 to UTF-16 into o (room for n bytes' worth), returns the length; bytes that are not
 * UTF-8 are taken as Latin-1, as Windows reads an ANSI file. */
static size_t to_utf16(const unsigned char *s, size_t n, wch *o)
{
    size_t k = 0;
    for (size_t i = 0; i < n;) {
        uint32_t c = s[i];
        int len = c >= 0xF0 ? 4 : c >= 0xE0 ? 3 : c >= 0xC0 ? 2 : 1, j;
        for (j = 1; j < len && i + j < n && (s[i + j] & 0xC0) == 0x80; j++) c = c << 6 | (s[i + j] & 63);
        if (len > 1 && j == len) c &= (1u << (5 * len + 1)) - 1; else { c = s[i]; len = 1; }
        i += len;
        if (c >= 0x10000) { o[k++] = 0xD800 + ((c - 0x10000) >> 10); o[k++] = 0xDC00 + (c & 0x3FF); }
        else o[k++] = c;
    }
    return k;
}

/* Reads pid's parent, thread count and name from /proc/<pid>/stat. */
static int proc_stat(long pid, long *ppid, long *threads, char *name, size_t size)
{
    char path[64], buf[1024];
    snprintf(path, sizeof path, "/proc/%ld/stat", pid);
    FILE *f = fopen(path, "r");
    if (!f) return 0;
    size_t n = fread(buf, 1, sizeof buf - 1, f);
    fclose(f);
    buf[n] = 0;
    char *open = strchr(buf, '('), *close = strrchr(buf, ')');
    if (!open || !close) return 0;
    if (name) snprintf(name, size, "%.*s", (int)(close - open - 1), open + 1);
    long t = 0;
    int ok = sscanf(close + 1, " %*c %ld %*d %*d %*d %*d %*u %*u %*u %*u %*u %*u %*u %*d %*d %*d %*d %ld", ppid, &t) >= 1;
    if (threads) *threads = t;
    return ok;
}

/* ---- ntdll ---- */

/* Mono passes Process.Handle, which on Linux is a pointer to its own MonoW32Handle record
 * (type, ref, signalled, in_use, mutex, cond, specific) whose process data begins with the pid;
 * -1 is Windows' pseudo handle of the calling process. */
struct mono_handle { int type; unsigned ref; int signalled, in_use; pthread_mutex_t m; pthread_cond_t c; int *specific; };

int NtQueryInformationProcess(void *handle, int cls, void **info, int len, int *retlen)
{
    struct mono_handle *h = handle;
    long pid = handle == (void *)-1 ? getpid() : h && h->type == 4 && h->specific ? *h->specific : 0, ppid;
    if (cls != 0) return (int)0xC0000003;                /* STATUS_INVALID_INFO_CLASS */
    if (len < (int)(6 * sizeof(void *))) return (int)0xC0000004; /* STATUS_INFO_LENGTH_MISMATCH */
    if (pid <= 0 || !proc_stat(pid, &ppid, NULL, NULL, 0)) return (int)0xC0000008; /* STATUS_INVALID_HANDLE */
    memset(info, 0, 6 * sizeof(void *));
    info[4] = (void *)pid;   /* UniqueProcessId */
    info[5] = (void *)ppid;  /* InheritedFromUniqueProcessId */
    if (retlen) *retlen = 6 * sizeof(void *);
    return 0;
}

/* ---- kernel32: process snapshot ---- */

typedef struct {
    uint32_t dwSize, cntUsage, th32ProcessID;
    void *th32DefaultHeapID;
    uint32_t th32ModuleID, cntThreads, th32ParentProcessID;
    int32_t pcPriClassBase;
    uint32_t dwFlags;
    unsigned char szExeFile[];
} PROCESSENTRY32;

struct entry { long pid, ppid, threads; char name[64]; };
struct snapshot { long magic; int count, pos; struct entry e[]; };
#define SNAP_MAGIC 0x54483332L
#define ERROR_NO_MORE_FILES 18

void *CreateToolhelp32Snapshot(uint32_t flags, uint32_t pid)
{
    DIR *d = opendir("/proc");
    struct dirent *de;
    int cap = 256;
    struct snapshot *s = malloc(sizeof *s + cap * sizeof(struct entry));
    if (!d || !s) { free(s); if (d) closedir(d); return (void *)-1; }
    s->magic = SNAP_MAGIC;
    s->count = s->pos = 0;
    while ((de = readdir(d))) {
        char *end;
        long id = strtol(de->d_name, &end, 10);
        if (*end || id <= 0) continue;
        if (s->count == cap) s = realloc(s, sizeof *s + (cap *= 2) * sizeof(struct entry));
        struct entry *e = &s->e[s->count];
        e->pid = id;
        if (proc_stat(id, &e->ppid, &e->threads, e->name, sizeof e->name)) s->count++;
    }
    closedir(d);
    return s;
}

static int fill_entry(struct snapshot *s, PROCESSENTRY32 *pe)
{
    size_t head = offsetof(PROCESSENTRY32, szExeFile), room, i;
    if (!s || s->magic != SNAP_MAGIC || !pe || pe->dwSize < head) { errno = 87; return 0; } /* ERROR_INVALID_PARAMETER */
    if (s->pos >= s->count) { errno = ERROR_NO_MORE_FILES; return 0; }
    struct entry *e = &s->e[s->pos++];
    room = pe->dwSize - head;
    pe->cntUsage = pe->th32ModuleID = pe->dwFlags = 0;
    pe->th32DefaultHeapID = NULL;
    pe->th32ProcessID = e->pid;
    pe->th32ParentProcessID = e->ppid;
    pe->cntThreads = e->threads;
    pe->pcPriClassBase = 8;
    if (room >= 520) {  /* the wide structure: WCHAR szExeFile[260] */
        wch w[64];
        size_t n = to_utf16((unsigned char *)e->name, strlen(e->name), w);
        for (i = 0; i < n; i++) ((wch *)pe->szExeFile)[i] = w[i];
        ((wch *)pe->szExeFile)[n] = 0;
    } else if (room) {
        snprintf((char *)pe->szExeFile, room, "%s", e->name);
    }
    return 1;
}

int Process32First(struct snapshot *s, PROCESSENTRY32 *pe)
{
    if (s && s->magic == SNAP_MAGIC) s->pos = 0;
    return fill_entry(s, pe);
}

int Process32Next(struct snapshot *s, PROCESSENTRY32 *pe)
{
    return fill_entry(s, pe);
}

int CloseHandle(struct snapshot *s)
{
    if (!s || s == (void *)-1 || s->magic != SNAP_MAGIC) { errno = 6; return 0; } /* ERROR_INVALID_HANDLE */
    s->magic = 0;
    free(s);
    return 1;
}

/* ---- kernel32: INI files ---- */

static int ieq(const wch *a, size_t n, const wch *b)
{
    size_t i = 0;
    for (; i < n && b[i]; i++)
        if ((a[i] < 128 ? tolower(a[i]) : a[i]) != (b[i] < 128 ? tolower(b[i]) : b[i])) return 0;
    return i == n && !b[i];
}

static int space(wch c) { return c == ' ' || c == '\t' || c == '\r'; }

/* Reads key in section of an INI file (ANSI/UTF-8, or UTF-16 with its byte order mark); the
 * default (trailing blanks cut) when the file, section or key is absent. Returns the characters
 * copied, at most size - 1, without the terminating NUL. Listing sections or keys (a null
 * section or key) is not done: no caller asks for it. */
int GetPrivateProfileStringW(const wch *app, const wch *key, const wch *def, wch *ret, uint32_t size, const wch *file)
{
    const wch *val = NULL;
    size_t vlen = 0, n = 0;
    wch *text = NULL;
    char *path = file ? to_utf8(file, 1) : NULL;
    FILE *f = path ? fopen(path, "rb") : NULL;
    int err = f ? 0 : 2;  /* ERROR_FILE_NOT_FOUND */
    free(path);
    if (f && app && key) {
        fseek(f, 0, SEEK_END);
        long bytes = ftell(f) > 0 ? ftell(f) : 0;
        unsigned char *raw = malloc(bytes + 2);
        rewind(f);
        bytes = fread(raw, 1, bytes, f);
        text = malloc((bytes + 1) * sizeof(wch));
        if (bytes >= 2 && raw[0] == 0xFF && raw[1] == 0xFE)
            for (long i = 2; i + 1 < bytes; i += 2) text[n++] = raw[i] | raw[i + 1] << 8;
        else if (bytes >= 3 && !memcmp(raw, "\xEF\xBB\xBF", 3)) n = to_utf16(raw + 3, bytes - 3, text);
        else n = to_utf16(raw, bytes, text);
        free(raw);
        int insec = 0;
        for (size_t i = 0; i < n && !val;) {
            size_t b = i, e;
            while (i < n && text[i] != '\n') i++;
            e = i++;
            while (b < e && space(text[b])) b++;
            while (e > b && space(text[e - 1])) e--;
            if (b == e || text[b] == ';') continue;
            if (text[b] == '[') {
                size_t c = b + 1, d;
                while (c < e && text[c] != ']') c++;
                for (b++, d = c; b < d && space(text[b]); b++);
                while (d > b && space(text[d - 1])) d--;
                insec = ieq(text + b, d - b, app);
            } else if (insec) {
                size_t q = b, k;
                while (q < e && text[q] != '=') q++;
                for (k = q; k > b && space(text[k - 1]); k--);
                if (q == e || !ieq(text + b, k - b, key)) continue;
                for (q++; q < e && space(text[q]); q++);
                if (e - q >= 2 && (text[q] == '"' || text[q] == '\'') && text[e - 1] == text[q]) { q++; e--; }
                val = text + q;
                vlen = e - q;
            }
        }
    }
    if (f) fclose(f);
    if (!val) {
        static const wch none[1];
        val = def ? def : none;
        for (vlen = 0; def && def[vlen]; vlen++);
        while (vlen && val[vlen - 1] == ' ') vlen--;
    }
    if (!size || !ret) vlen = 0;
    else {
        if (vlen > size - 1) vlen = size - 1;
        memcpy(ret, val, vlen * sizeof(wch));
        ret[vlen] = 0;
    }
    free(text);
    errno = err;
    return (int)vlen;
}

/* ---- user32: focus and window drag, no Linux counterpart ---- */

int SetForegroundWindow(void *hwnd) { return 1; }
int ReleaseCapture(void) { return 1; }
void *SendMessage(void *hwnd, uint32_t msg, void *w, void *l) { return NULL; }

/* ---- netapi32 ---- */

/* SHARE_INFO_2 and SHARE_INFO_502 begin alike up to the password. */
typedef struct { wch *netname; uint32_t type; wch *remark; uint32_t permissions, max_uses, current_uses; wch *path; } SHARE_INFO_2;

/* Records the share as a "name<TAB>path" line in $WIN32STUBS_SHARES, or else in
 * ~/.local/share/win32stubs/shares. Share names compare case-insensitively, as on Windows. */
int NetShareAdd(const wch *server, uint32_t level, SHARE_INFO_2 *info, uint32_t *parm_err)
{
    char file[4096], line[8192], *name, *path;
    const char *env = getenv("WIN32STUBS_SHARES"), *home = getenv("HOME");
    struct stat st;
    int ret = 0;
    if (level != 2 && level != 502) return 124;                 /* ERROR_INVALID_LEVEL */
    if (!info || !info->netname || !info->path) return 87;     /* ERROR_INVALID_PARAMETER */
    if (env && *env) snprintf(file, sizeof file, "%s", env);
    else snprintf(file, sizeof file, "%s/.local/share/win32stubs/shares", home ? home : ".");
    for (char *p = strchr(file + 1, '/'); p; p = strchr(p + 1, '/')) { *p = 0; mkdir(file, 0755); *p = '/'; }
    name = to_utf8(info->netname, 0);
    path = to_utf8(info->path, 1);
    if (stat(path, &st) || !S_ISDIR(st.st_mode)) ret = 2116;  /* NERR_UnknownDevDir */
    FILE *f = ret ? NULL : fopen(file, "a+");
    if (!ret && !f) ret = 5;                                     /* ERROR_ACCESS_DENIED */
    while (f && !ret && fgets(line, sizeof line, f)) {
        char *tab = strchr(line, '\t');
        if (tab && (size_t)(tab - line) == strlen(name) && !strncasecmp(line, name, tab - line)) ret = 2118; /* NERR_DuplicateShare */
    }
    if (f && !ret) fprintf(f, "%s\t%s\n", name, path);
    if (f) fclose(f);
    free(name);
    free(path);
    return ret;
}

/* ---- shlwapi ---- */

/* IsOS, imported by ordinal 437 (mapped by name with a dllentry): no Windows edition applies. */
int IsOS(uint32_t os) { return 0; }
