/* Stand-in for kernel32.dll (see desktop.h): the processes of the listed windows, by the process IDs
 * that user32's stand-in gives them. */
#include "desktop.h"

intptr_t OpenProcess(uint32_t access, int inherit, uint32_t process)
{
    window_t windows[MAX_WINDOWS];
    int count = read_windows(windows);
    return process > PROCESS_BASE && process <= PROCESS_BASE + (uint32_t)count ? (intptr_t)process : 0;
}

/* The image name of the process, as the list names it (no folder). */
int QueryFullProcessImageNameA(intptr_t process, uint32_t flags, char *name, uint32_t *size)
{
    window_t windows[MAX_WINDOWS];
    int count = read_windows(windows), index = (int)process - PROCESS_BASE - 1;
    if (index < 0 || index >= count || !size)
        return 0;
    *size = (uint32_t)snprintf(name, *size, "%s.exe", windows[index].process);
    return 1;
}

int CloseHandle(intptr_t handle)
{
    return 1;
}

/* The HID device's collections (see setupapi.c and hid.c) are the only files that open. */
intptr_t CreateFileA(const char *name, uint32_t access, uint32_t share, void *security, uint32_t disposition, uint32_t flags, intptr_t template)
{
    const char *collection = strstr(name, "&col0");
    if (strncmp(name, "\\\\?\\hid#vid_ff00&pid_ff00&", 26) || !collection || collection[5] < '1' || collection[5] > '2')
        return -1;
    return 0x4800 + collection[5] - '0';
}

int WriteFile(intptr_t handle, const uint8_t *buffer, uint32_t length, uint32_t *written, void *overlapped)
{
    if (handle != 0x4801 && handle != 0x4802)
        return 0;
    desktop_log("hid write %u bytes, report %d", length, length > 3 ? buffer[3] : 0);
    if (written)
        *written = length;
    return 1;
}
