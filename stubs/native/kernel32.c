/* Stand-in for kernel32.dll (see desktop.h): the processes of the listed windows, by the process IDs
 * that user32's stand-in gives them. */
#include "desktop.h"

intptr_t OpenProcess(uint32_t access, int inherit, uint32_t process)
{
    window_t windows[MAX_WINDOWS];
    int count = read_windows(windows);
    return process > 10000 && process <= 10000 + (uint32_t)count ? (intptr_t)process : 0;
}

/* The image name of the process, as the list names it (no folder). */
int QueryFullProcessImageNameA(intptr_t process, uint32_t flags, char *name, uint32_t *size)
{
    window_t windows[MAX_WINDOWS];
    int count = read_windows(windows), index = (int)process - 10001;
    if (index < 0 || index >= count || !size)
        return 0;
    *size = (uint32_t)snprintf(name, *size, "%s.exe", windows[index].process);
    return 1;
}

int CloseHandle(intptr_t handle)
{
    return 1;
}
