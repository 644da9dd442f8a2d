/* Helyettesítő (stand-in) a Windows-héj hívásaihoz Linuxon, Mono alatt: nem a valódi shell32/user32.
   A build libshell32.so és libuser32.so néven fordítja Sav.exe mellé.
   Nincs tálca és más sáv, ami helyet foglalna: a kért téglalapot adja vissza; ikonja nincs. */
#include <stdint.h>
#include <string.h>

typedef struct { int left, top, right, bottom; } RECT;
typedef struct { int cbSize; void *hWnd; unsigned uCallbackMessage, uEdge; RECT rc; intptr_t lParam; } APPBARDATA;

static void *sav_ablak[64];

/* ABM_NEW=0 fölveszi az ablakot, ABM_REMOVE=1 elfelejti,
   ABM_QUERYPOS=2 és ABM_SETPOS=3 a kért téglalapot hagyja */
uintptr_t SHAppBarMessage(unsigned msg, APPBARDATA *d)
{
    int i, hol = -1;
    for (i = 0; i < 64; i++) if (sav_ablak[i] == d->hWnd) hol = i;
    if (msg == 0) {
        if (hol >= 0) return 0;
        for (i = 0; i < 64; i++) if (!sav_ablak[i]) { sav_ablak[i] = d->hWnd; return 1; }
        return 0;
    }
    if (msg == 1) { if (hol >= 0) sav_ablak[hol] = 0; return 1; }
    return 1;
}

/* nincs ikon: hIcon üres marad */
intptr_t SHGetFileInfo(const char *ut, unsigned attr, void **psfi, unsigned cb, unsigned flags)
{
    psfi[0] = 0;
    return 0;
}

/* ugyanarra a szövegre ugyanaz az azonosító, 0xC000-tól */
static char *nevek[256];
unsigned RegisterWindowMessage(const char *nev)
{
    int i;
    for (i = 0; i < 256 && nevek[i]; i++) if (!strcmp(nevek[i], nev)) return 0xC000 + i;
    if (i == 256) return 0;
    nevek[i] = strdup(nev);
    return 0xC000 + i;
}

int DestroyIcon(void *h) { return 1; }
