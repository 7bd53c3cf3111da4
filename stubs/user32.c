/* Stand-in for the three window functions of Windows' user32.dll that UpgradeFlashForm calls to
 * bring the flash tool's windows forward. Windows' window manager is a host this machine lacks:
 * there are no top-level Windows windows to walk, so the walk ends at once. Mono's own mapping of
 * user32.dll lacks these entry points; stubs/with points the program's user32 imports here. */

#include <stddef.h>

void *FindWindowEx(void *parent, void *childAfter, const char *className, const char *windowName)
{
    (void)parent; (void)childAfter; (void)className; (void)windowName;
    return NULL; /* no further window */
}

int GetWindowThreadProcessId(void *window, int *processId)
{
    (void)window;
    if (processId)
        *processId = 0;
    return 0;
}

int SetForegroundWindow(void *window)
{
    (void)window;
    return 0;
}
