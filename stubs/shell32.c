/* Stand-in for the two recycle-bin calls of Windows' shell32.dll that Temizleyici makes:
 * SHQueryRecycleBinW and SHEmptyRecycleBinW. The Windows shell is not on this machine, so this
 * library works on the desktop trash folder instead ($XDG_DATA_HOME/Trash, else
 * ~/.local/share/Trash, with files/ and info/). Mono resolves DllImport("shell32.dll") to
 * libshell32.so found on LD_LIBRARY_PATH. The root path argument is ignored (there is one trash),
 * as are the window and the flags. Return codes are Windows' HRESULTs.
 * Built by stubs/hazirla.sh: gcc -shared -fPIC -O2 -o stubs/libshell32.so stubs/shell32.c */
#define _XOPEN_SOURCE 700
#include <dirent.h>
#include <ftw.h>
#include <limits.h>
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <sys/stat.h>
#include <errno.h>

#define S_OK 0
#define E_FAIL ((int32_t)0x80004005)
#define E_INVALIDARG ((int32_t)0x80070057)

/* Natural alignment: i64Size at offset 8 on 64-bit, as shellapi.h lays it out on 64-bit Windows. */
typedef struct
{
    uint32_t cbSize;
    int64_t i64Size;
    int64_t i64NumItems;
} SHQUERYRBINFO;

static void cop_yolu(char *yol, size_t n, const char *alt)
{
    const char *x = getenv("XDG_DATA_HOME"), *h = getenv("HOME");
    if (x && *x) snprintf(yol, n, "%s/Trash/%s", x, alt);
    else snprintf(yol, n, "%s/.local/share/Trash/%s", h ? h : "", alt);
}

static int64_t toplam;
static int hata;

static int say(const char *p, const struct stat *st, int tur, struct FTW *f)
{
    (void)p; (void)f;
    if (tur == FTW_F || tur == FTW_SL) toplam += st->st_size;
    else if (tur == FTW_DNR || tur == FTW_NS) hata = 1;
    return 0;
}

static int sil(const char *p, const struct stat *st, int tur, struct FTW *f)
{
    (void)st; (void)tur;
    /* Level 0 is files/ or info/ itself, which stays. */
    if (f->level > 0 && remove(p) != 0) hata = 1;
    return 0;
}

int32_t SHQueryRecycleBinW(const uint16_t *pszRootPath, SHQUERYRBINFO *bilgi)
{
    char yol[PATH_MAX];
    (void)pszRootPath;
    if (!bilgi || bilgi->cbSize != sizeof(SHQUERYRBINFO)) return E_INVALIDARG;
    bilgi->i64Size = bilgi->i64NumItems = 0;
    cop_yolu(yol, sizeof yol, "files");
    DIR *d = opendir(yol);
    /* No trash folder yet means an empty bin. */
    if (!d) return errno == ENOENT ? S_OK : E_FAIL;
    struct dirent *e;
    while ((e = readdir(d)) != NULL)
        if (strcmp(e->d_name, ".") && strcmp(e->d_name, "..")) bilgi->i64NumItems++;
    closedir(d);
    toplam = 0; hata = 0;
    if (nftw(yol, say, 16, FTW_PHYS) != 0 || hata) return E_FAIL;
    bilgi->i64Size = toplam;
    return S_OK;
}

int32_t SHEmptyRecycleBinW(void *hwnd, const uint16_t *pszRootPath, uint32_t dwFlags)
{
    char yol[PATH_MAX];
    const char *altlar[] = { "files", "info" };
    (void)hwnd; (void)pszRootPath; (void)dwFlags;
    hata = 0;
    for (int i = 0; i < 2; i++)
    {
        cop_yolu(yol, sizeof yol, altlar[i]);
        struct stat st;
        if (stat(yol, &st) != 0) continue;
        if (nftw(yol, sil, 16, FTW_DEPTH | FTW_PHYS) != 0) hata = 1;
    }
    return hata ? E_FAIL : S_OK;
}
