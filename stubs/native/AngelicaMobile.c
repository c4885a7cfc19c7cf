/*
 * AngelicaMobile.c - a stand-in for the engine's native library "AngelicaMobile"
 * (libAngelicaMobile.so), so the C# client can run on Linux.
 *
 * What it does:
 *  - File access (exp_af_*): remembers a base dir and a backup base dir
 *    ("assets://x" means "$UNITY_STREAMING_ASSETS/x", or "StreamingAssets/x"
 *    relative to the cwd when that variable is unset) and reads loose files
 *    below them: base dir first, then backup dir; absolute paths as is.
 *  - Package "opening" only checks that the package file exists and records it.
 *  - Log / exception callbacks from C# are kept and used for the library's messages.
 *  - gifConvertPng really decodes a GIF (giflib 5) and writes one RGBA PNG per
 *    frame (libpng), composited on the logical screen.
 *  - showQuitTips logs a line instead of showing a dialog; the walkable-map
 *    queries answer "walkable" everywhere; the Lua state pointer is only stored.
 *
 * What it does not do: the engine's package format is not rebuilt. Nothing is
 * ever read from inside a package; files must exist as loose files on disk.
 * Read-only flag, keep-full-path flag and algorithm id are stored but unused.
 *
 * Build: gcc -shared -fPIC -O2 -o libAngelicaMobile.so AngelicaMobile.c -lgif -lpng
 * C# bool is marshalled as a 4-byte int, so every bool here is an int.
 */
#include <stdarg.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <sys/stat.h>
#include <gif_lib.h>
#include <png.h>

#define EXPORT __attribute__((visibility("default")))

typedef void (*UnityLogFn)(int logType, const char *msg);
typedef void (*UnityExceptionFn)(const char *msg);

enum { LOG_ERROR = 0, LOG_ASSERT = 1, LOG_WARNING = 2, LOG_LOG = 3, LOG_EXCEPTION = 4 };

typedef struct { char *pck; char *folder; } Package;

static UnityLogFn g_log;
static UnityExceptionFn g_exception;
static void *g_lua;
static char *g_base;
static char *g_backup;
static int g_readonly, g_keepfullpath, g_algorithm;
static Package *g_packages;
static int g_npackages;

/* ---- helpers ---------------------------------------------------------- */

static void logf_(int type, const char *fmt, ...)
{
    char buf[1024];
    va_list ap;
    va_start(ap, fmt);
    vsnprintf(buf, sizeof buf, fmt, ap);
    va_end(ap);
    if (g_log)
        g_log(type, buf);
    else
        fprintf(stderr, "[AngelicaMobile] %s\n", buf);
}

/* Copy a string of at most n bytes (n <= 0: unbounded), stopping at NUL. */
static char *dup_n(const char *s, int n)
{
    size_t len;
    char *r;
    if (!s)
        return NULL;
    if (n > 0) {
        const char *z = memchr(s, '\0', (size_t)n);
        len = z ? (size_t)(z - s) : (size_t)n;
    } else {
        len = strlen(s);
    }
    r = malloc(len + 1);
    if (!r)
        return NULL;
    memcpy(r, s, len);
    r[len] = '\0';
    return r;
}

/* a + "/" + b in a new string; "assets://" on a is mapped, backslashes become '/'. */
static char *join_path(const char *a, const char *b)
{
    const char *root = "", *sep1 = "", *sep2 = "", *last;
    size_t n;
    char *r, *p;

    if (!a) a = "";
    if (!b) b = "";
    if (strncmp(a, "assets://", 9) == 0) {
        root = getenv("UNITY_STREAMING_ASSETS");
        if (!root || !*root)
            root = "StreamingAssets";
        a += 9;
        if (*a && root[strlen(root) - 1] != '/')
            sep1 = "/";
    }
    last = *a ? a : root;
    if (*b && *last && last[strlen(last) - 1] != '/')
        sep2 = "/";
    n = strlen(root) + strlen(a) + strlen(b) + 3;
    if (!(r = malloc(n)))
        return NULL;
    snprintf(r, n, "%s%s%s%s%s", root, sep1, a, sep2, b);
    for (p = r; *p; p++)
        if (*p == '\\')
            *p = '/';
    return r;
}

static int is_regular_file(const char *path)
{
    struct stat st;
    return path && stat(path, &st) == 0 && S_ISREG(st.st_mode);
}

/* Find a loose file: absolute (or assets://) as is, else base dir, else backup dir.
 * Returns a malloc'ed path of an existing regular file, or NULL. */
static char *find_file(const char *rel)
{
    const char *dirs[2];
    int i;
    char *p;
    if (!rel || !*rel)
        return NULL;
    if (rel[0] == '/' || strncmp(rel, "assets://", 9) == 0) {
        p = join_path(rel, NULL);
        if (!is_regular_file(p)) {
            free(p);
            p = NULL;
        }
        return p;
    }
    dirs[0] = g_base;
    dirs[1] = g_backup;
    for (i = 0; i < 2; i++) {
        if (!dirs[i])
            continue;
        p = join_path(dirs[i], rel);
        if (is_regular_file(p))
            return p;
        free(p);
    }
    return NULL;
}

static int read_whole_file(const char *path, unsigned char **pData, int *nLength)
{
    FILE *f;
    long size;
    unsigned char *buf;

    *pData = NULL;
    *nLength = 0;
    if (!is_regular_file(path) || !(f = fopen(path, "rb")))
        return 0;
    if (fseek(f, 0, SEEK_END) != 0 || (size = ftell(f)) < 0 || size > 0x7fffffffL ||
        fseek(f, 0, SEEK_SET) != 0) {
        fclose(f);
        return 0;
    }
    buf = malloc(size > 0 ? (size_t)size : 1);
    if (!buf) {
        fclose(f);
        if (g_exception)
            g_exception("AngelicaMobile: out of memory reading file");
        return 0;
    }
    if (fread(buf, 1, (size_t)size, f) != (size_t)size) {
        fclose(f);
        free(buf);
        return 0;
    }
    fclose(f);
    *pData = buf;
    *nLength = (int)size;
    return 1;
}

/* ---- exp_af_* file API ------------------------------------------------ */

EXPORT int exp_af_Initialize(void) { return 1; }
EXPORT int exp_af_Finalize(void) { return 1; }

EXPORT int exp_af_SetBaseDir(const char *dir)
{
    free(g_base);
    g_base = dup_n(dir, 0);
    return g_base != NULL;
}

EXPORT int exp_af_SetBackupBaseDir(const char *dir)
{
    free(g_backup);
    g_backup = dup_n(dir, 0);
    return g_backup != NULL;
}

EXPORT void exp_af_SetReadOnly(int b) { g_readonly = b; }
EXPORT void exp_af_SetKeepFullPath(int b) { g_keepfullpath = b; }
EXPORT void exp_af_SetAlgorithmID(int id) { g_algorithm = id; }

static int open_package(const char *dir, const char *pck, int pckLen, const char *folder, int folderLen)
{
    char *name = dup_n(pck, pckLen);
    char *path = NULL;
    Package *grown;

    if (name && *name)
        path = (name[0] == '/') ? join_path(name, NULL) : join_path(dir, name);
    free(name);
    if (!is_regular_file(path)) {
        logf_(LOG_WARNING, "package not found: %s", path ? path : "(null)");
        free(path);
        return 0;
    }
    grown = realloc(g_packages, (size_t)(g_npackages + 1) * sizeof *g_packages);
    if (!grown) {
        free(path);
        return 0;
    }
    g_packages = grown;
    g_packages[g_npackages].pck = path;
    g_packages[g_npackages].folder = dup_n(folder, folderLen);
    g_npackages++;
    return 1;
}

EXPORT int exp_af_OpenFilePackage(const char *pck, int pckLen, const char *folder, int folderLen)
{
    return open_package(g_base, pck, pckLen, folder, folderLen);
}

EXPORT int exp_af_OpenBackupFilePackage(const char *pck, int pckLen, const char *folder, int folderLen)
{
    return open_package(g_backup, pck, pckLen, folder, folderLen);
}

EXPORT void exp_af_CloseAllFilePackages(void)
{
    int i;
    for (i = 0; i < g_npackages; i++) {
        free(g_packages[i].pck);
        free(g_packages[i].folder);
    }
    free(g_packages);
    g_packages = NULL;
    g_npackages = 0;
}

EXPORT int exp_af_ReadFileAllBytes(const char *path, int pathLen, unsigned char **pData, int *nLength)
{
    char *rel = dup_n(path, pathLen);
    char *full = find_file(rel);
    int ok = read_whole_file(full, pData, nLength);
    free(rel);
    free(full);
    return ok;
}

EXPORT int exp_af_ReadSepFileAllBytes(const char *path, int pathLen, unsigned char **pData, int *nLength)
{
    char *p = dup_n(path, pathLen);
    int ok = read_whole_file(p, pData, nLength);
    free(p);
    return ok;
}

EXPORT void exp_af_ReleaseFileBuffer(void *p) { free(p); }

EXPORT int exp_af_IsFileExist(const char *path)
{
    char *full = find_file(path);
    free(full);
    return full != NULL;
}

/* ---- runtime glue ------------------------------------------------------ */

EXPORT void setupAssetFILEWrapper(void)
{
    logf_(LOG_LOG, "setupAssetFILEWrapper: plain files on Linux, nothing to set up");
}

EXPORT void exp_init_UnityLog(UnityLogFn f)
{
    g_log = f;
    if (f)
        logf_(LOG_LOG, "native log ready");
}

EXPORT void exp_init_UnityException(UnityExceptionFn f) { g_exception = f; }
EXPORT void exp_setup_luastate(void *L) { g_lua = L; }
EXPORT void exp_clear_luastate(void) { g_lua = NULL; }
EXPORT void showQuitTips(void) { logf_(LOG_LOG, "showQuitTips"); }

/* No walkable map is held: every point is reachable and movable. */
EXPORT int exp_GetPixel_Reachable(float x, float z) { (void)x; (void)z; return 1; }
EXPORT int exp_GetPixel_Movable(float x, float z) { (void)x; (void)z; return 1; }

/* ---- GIF -> PNG frames -------------------------------------------------- */

static int write_png(const char *path, const unsigned char *rgba, int w, int h)
{
    FILE *f = fopen(path, "wb");
    png_structp png;
    png_infop info;
    int y;

    if (!f)
        return 0;
    png = png_create_write_struct(PNG_LIBPNG_VER_STRING, NULL, NULL, NULL);
    info = png ? png_create_info_struct(png) : NULL;
    if (!info || setjmp(png_jmpbuf(png))) {
        png_destroy_write_struct(&png, info ? &info : NULL);
        fclose(f);
        return 0;
    }
    png_init_io(png, f);
    png_set_IHDR(png, info, (png_uint_32)w, (png_uint_32)h, 8, PNG_COLOR_TYPE_RGBA,
                 PNG_INTERLACE_NONE, PNG_COMPRESSION_TYPE_DEFAULT, PNG_FILTER_TYPE_DEFAULT);
    png_write_info(png, info);
    for (y = 0; y < h; y++)
        png_write_row(png, (png_const_bytep)(rgba + (size_t)y * w * 4));
    png_write_end(png, info);
    png_destroy_write_struct(&png, &info);
    return fclose(f) == 0;
}

/* Writes <path minus extension>_<i>.png for every frame; returns frame count or -1. */
EXPORT int gifConvertPng(const char *path)
{
    int err = 0, i, x, y, w, h, count = -1;
    GifFileType *gif;
    unsigned char *canvas = NULL, *saved = NULL;
    char *stem = NULL, *out = NULL, *dot, *slash;

    if (!path || !(gif = DGifOpenFileName(path, &err)))
        return -1;
    if (DGifSlurp(gif) != GIF_OK)
        goto done;
    w = gif->SWidth;
    h = gif->SHeight;
    for (i = 0; i < gif->ImageCount; i++) {  /* tolerate a zero logical screen */
        const GifImageDesc *d = &gif->SavedImages[i].ImageDesc;
        if (d->Left + d->Width > w) w = d->Left + d->Width;
        if (d->Top + d->Height > h) h = d->Top + d->Height;
    }
    stem = dup_n(path, 0);
    out = malloc(strlen(path) + 32);
    canvas = calloc((size_t)(w > 0 ? w : 1) * (h > 0 ? h : 1), 4);
    saved = malloc((size_t)(w > 0 ? w : 1) * (h > 0 ? h : 1) * 4);
    if (!stem || !out || !canvas || !saved)
        goto done;
    dot = strrchr(stem, '.');
    slash = strrchr(stem, '/');
    if (dot && (!slash || dot > slash))
        *dot = '\0';

    for (i = 0; i < gif->ImageCount; i++) {
        const SavedImage *img = &gif->SavedImages[i];
        const GifImageDesc *d = &img->ImageDesc;
        const ColorMapObject *cmap = d->ColorMap ? d->ColorMap : gif->SColorMap;
        GraphicsControlBlock gcb;

        gcb.TransparentColor = NO_TRANSPARENT_COLOR;
        gcb.DisposalMode = DISPOSAL_UNSPECIFIED;
        DGifSavedExtensionToGCB(gif, i, &gcb);
        if (gcb.DisposalMode == DISPOSE_PREVIOUS)
            memcpy(saved, canvas, (size_t)w * h * 4);

        for (y = 0; cmap && img->RasterBits && y < d->Height; y++) {
            int cy = d->Top + y;
            if (cy < 0 || cy >= h)
                continue;
            for (x = 0; x < d->Width; x++) {
                int cx = d->Left + x, idx = img->RasterBits[(size_t)y * d->Width + x];
                unsigned char *px;
                if (cx < 0 || cx >= w || idx == gcb.TransparentColor || idx >= cmap->ColorCount)
                    continue;
                px = canvas + ((size_t)cy * w + cx) * 4;
                px[0] = cmap->Colors[idx].Red;
                px[1] = cmap->Colors[idx].Green;
                px[2] = cmap->Colors[idx].Blue;
                px[3] = 255;
            }
        }

        snprintf(out, strlen(path) + 32, "%s_%d.png", stem, i);
        if (!write_png(out, canvas, w, h)) {
            logf_(LOG_ERROR, "gifConvertPng: cannot write %s", out);
            goto done;
        }

        if (gcb.DisposalMode == DISPOSE_BACKGROUND) {
            for (y = d->Top; y < d->Top + d->Height && y < h; y++)
                for (x = d->Left; x < d->Left + d->Width && x < w; x++)
                    if (x >= 0 && y >= 0)
                        memset(canvas + ((size_t)y * w + x) * 4, 0, 4);
        } else if (gcb.DisposalMode == DISPOSE_PREVIOUS) {
            memcpy(canvas, saved, (size_t)w * h * 4);
        }
    }
    count = gif->ImageCount;
done:
    DGifCloseFile(gif, &err);
    free(canvas);
    free(saved);
    free(stem);
    free(out);
    return count;
}
