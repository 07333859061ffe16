/* Stand-in for the Windows desktop's user32.dll, which Mono does not have. It models only the
 * desktop's window chain that DreamScapes looks up: Progman, its child SHELLDLL_DefView, and
 * that one's child SysListView32; any other lookup answers 0. Built as libuser32.so beside
 * DreamScapes.exe, where Mono looks for the user32.dll imports. */
#include <stdio.h>
#include <string.h>

#define PROGMAN ((void *)0x10010)
#define DEFVIEW ((void *)0x10020)
#define LISTVIEW ((void *)0x10030)
#define DESKTOP ((void *)0x10000)

void *GetDesktopWindow(void) {
    return DESKTOP;
}

void *FindWindowA(const char *className, void *windowName) {
    return className && strcmp(className, "Progman") == 0 ? PROGMAN : NULL;
}

void *FindWindowExA(void *parent, void *childAfter, const char *className, void *windowName) {
    if (childAfter || !className) {
        return NULL;
    }
    if (parent == PROGMAN && strcmp(className, "SHELLDLL_DefView") == 0) {
        return DEFVIEW;
    }
    if (parent == DEFVIEW && strcmp(className, "SysListView32") == 0) {
        return LISTVIEW;
    }
    return NULL;
}

int SetWindowPos(void *hWnd, void *hWndInsertAfter, int x, int y, int cx, int cy, unsigned flags) {
    return hWnd != NULL;
}

int InvalidateRect(void *hWnd, void *hRgn, int bErase) {
    printf("user32.InvalidateRect %p\n", hWnd);
    fflush(stdout);
    return hWnd != NULL;
}

int UpdateWindow(void *hWnd) {
    printf("user32.UpdateWindow %p\n", hWnd);
    fflush(stdout);
    return hWnd != NULL;
}
