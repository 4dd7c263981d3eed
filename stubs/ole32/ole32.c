/* Stand-in for Windows' COM runtime (ole32.dll) as far as the add-in reaches it: Mono calls
 * CoCreateInstance for Activator.CreateInstance of a COM type, and the one class the add-in creates
 * so is urlmon's Internet security manager. This one answers MapUrlToZone from the zone mappings
 * that SetZoneMapping stored in this process (others are in the Internet zone) and implements no
 * other method. Mono aborts on any failed creation, so every other class is refused the same way
 * Windows refuses an unregistered one. Built by build.sh into bin/libole32.dll.so, found through
 * LD_LIBRARY_PATH. */
#include <stdint.h>
#include <stdlib.h>
#include <string.h>

typedef int32_t HRESULT;
typedef uint32_t DWORD;
typedef uint16_t WCHAR;
typedef struct { uint32_t a; uint16_t b, c; uint8_t d[8]; } GUID;

#define S_OK 0
#define E_NOTIMPL ((HRESULT)0x80004001)
#define E_NOINTERFACE ((HRESULT)0x80004002)
#define E_POINTER ((HRESULT)0x80004003)
#define E_OUTOFMEMORY ((HRESULT)0x8007000E)
#define REGDB_E_CLASSNOTREG ((HRESULT)0x80040154)
#define URLZONE_INTERNET 3

static const GUID CLSID_InternetSecurityManager = { 0x7b8a2d94, 0x0ac9, 0x11d1, { 0x89, 0x6c, 0x00, 0xc0, 0x4f, 0xb6, 0xbf, 0xc4 } };
static const GUID IID_IUnknown = { 0x00000000, 0x0000, 0x0000, { 0xc0, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x46 } };
static const GUID IID_IInternetSecurityManager = { 0x79eac9ee, 0xbaf9, 0x11ce, { 0x8c, 0x82, 0x00, 0xaa, 0x00, 0x4b, 0xa9, 0x0b } };

typedef struct Mapping { DWORD zone; WCHAR *pattern; struct Mapping *next; } Mapping;
static Mapping *mappings;

typedef struct SecurityManager { const void *const *vtbl; int refs; } SecurityManager;

static size_t wlen(const WCHAR *s) { size_t n = 0; while (s[n]) n++; return n; }

static int wequal_nocase(const WCHAR *a, const WCHAR *b, size_t n)
{
    for (size_t i = 0; i < n; i++)
    {
        WCHAR x = a[i] >= 'A' && a[i] <= 'Z' ? a[i] + 32 : a[i];
        WCHAR y = b[i] >= 'A' && b[i] <= 'Z' ? b[i] + 32 : b[i];
        if (x != y) return 0;
    }
    return 1;
}

// "scheme://*.domain" covers the domain and every host under it; any other pattern covers itself.
static int covers(const WCHAR *pattern, const WCHAR *url)
{
    size_t p = wlen(pattern), u = wlen(url), s = 0;
    if (p == u && wequal_nocase(pattern, url, p)) return 1;
    while (s + 2 < p && !(pattern[s] == ':' && pattern[s + 1] == '/' && pattern[s + 2] == '/')) s++;
    if (s + 5 > p || pattern[s + 3] != '*' || pattern[s + 4] != '.' || u < s + 3 || !wequal_nocase(pattern, url, s + 3)) return 0;
    const WCHAR *domain = pattern + s + 5, *host = url + s + 3;
    size_t d = p - s - 5, h = wlen(host);
    for (size_t end = 0; end <= h; end++)
        if (end == h || host[end] == '/' || host[end] == ':') { h = end; break; }
    return (h == d && wequal_nocase(host, domain, d)) || (h > d && host[h - d - 1] == '.' && wequal_nocase(host + h - d, domain, d));
}

static HRESULT QueryInterface(SecurityManager *self, const GUID *iid, void **out)
{
    if (!out) return E_POINTER;
    if (memcmp(iid, &IID_IUnknown, sizeof(GUID)) && memcmp(iid, &IID_IInternetSecurityManager, sizeof(GUID))) { *out = NULL; return E_NOINTERFACE; }
    self->refs++;
    *out = self;
    return S_OK;
}
static DWORD AddRef(SecurityManager *self) { return ++self->refs; }
static DWORD Release(SecurityManager *self)
{
    int left = --self->refs;
    if (left == 0) free(self);
    return left;
}
static HRESULT NotImplemented(void) { return E_NOTIMPL; }

static HRESULT MapUrlToZone(SecurityManager *self, const WCHAR *url, DWORD *zone, DWORD flags)
{
    (void)self; (void)flags;
    if (!url || !zone) return E_POINTER;
    *zone = URLZONE_INTERNET;
    for (Mapping *m = mappings; m; m = m->next)
        if (covers(m->pattern, url)) { *zone = m->zone; break; }
    return S_OK;
}

static HRESULT SetZoneMapping(SecurityManager *self, DWORD zone, const WCHAR *pattern, DWORD flags)
{
    (void)self; (void)flags;
    if (!pattern) return E_POINTER;
    size_t n = (wlen(pattern) + 1) * sizeof(WCHAR);
    Mapping *m = malloc(sizeof(Mapping));
    if (!m || !(m->pattern = malloc(n))) { free(m); return E_OUTOFMEMORY; }
    memcpy(m->pattern, pattern, n);
    m->zone = zone;
    m->next = mappings;
    mappings = m;
    return S_OK;
}

/* IUnknown, then IInternetSecurityManager in its declared order. */
static const void *const vtbl[] = {
    (void *)QueryInterface, (void *)AddRef, (void *)Release,
    (void *)NotImplemented /* SetSecuritySite */, (void *)NotImplemented /* GetSecuritySite */,
    (void *)MapUrlToZone, (void *)NotImplemented /* GetSecurityId */, (void *)NotImplemented /* ProcessUrlAction */,
    (void *)NotImplemented /* QueryCustomPolicy */, (void *)SetZoneMapping, (void *)NotImplemented /* GetZoneMappings */,
};

HRESULT CoCreateInstance(const GUID *clsid, void *outer, DWORD context, const GUID *iid, void **out)
{
    (void)outer; (void)context;
    if (!out) return E_POINTER;
    *out = NULL;
    if (memcmp(clsid, &CLSID_InternetSecurityManager, sizeof(GUID))) return REGDB_E_CLASSNOTREG;
    SecurityManager *self = malloc(sizeof(SecurityManager));
    if (!self) return E_OUTOFMEMORY;
    self->vtbl = vtbl;
    self->refs = 0;
    HRESULT hr = QueryInterface(self, iid, out);
    if (hr != S_OK) free(self);
    return hr;
}
