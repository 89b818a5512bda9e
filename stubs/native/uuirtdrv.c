/* Stand-in for the USB-UIRT driver (uuirtdrv.dll) and its device. The device is plugged in while
 * RS_UUIRT_DEVICE is set. Each code transmitted is written as one line to the desktop log (the file
 * named by RS_DESKTOP_LOG, stderr when unset); learning waits for a code to be transmitted (the
 * device's receiver sees its own transmitter), reports its progress and hands back the last code. */
#include <unistd.h>
#include "desktop.h"

#define DEVICE 0x5501

typedef void (*learn_callback)(uint32_t progress, uint32_t quality, uint32_t carrier, void *user);

static char last_code[4096];


intptr_t UUIRTOpen(void)
{
    return getenv("RS_UUIRT_DEVICE") ? DEVICE : -1;
}

int UUIRTClose(intptr_t handle)
{
    return handle == DEVICE;
}

int UUIRTTransmitIR(intptr_t handle, const char *code, int format, int repeat, int wait, void *event, void *reserved0, void *reserved1)
{
    if (handle != DEVICE || !code)
        return 0;
    snprintf(last_code, sizeof last_code, "%s", code);
    desktop_log("uuirt transmit %s repeat %d %s", format == 0x10 ? "pronto" : "uuirt", repeat, code);
    return 1;
}

int UUIRTLearnIR(intptr_t handle, int format, char *code, learn_callback progress, void *user, volatile int *abort, uint32_t param1, void *reserved0, void *reserved1)
{
    uint32_t percent;
    if (handle != DEVICE)
        return 0;
    desktop_log("uuirt learn");
    while (!last_code[0])
    {
        if (abort && *abort)
            return 0;
        usleep(50000);
    }
    for (percent = 25; percent <= 100; percent += 25)
    {
        if (progress)
            progress(percent, 100, 38000, user);
        usleep(50000);
    }
    strcpy(code, last_code);
    return 1;
}
