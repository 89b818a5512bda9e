/* Stand-in for hid.dll and the HID device: one device, vendor and product ID FF00, whose two
 * collections setupapi.c lists and kernel32's CreateFile opens (handles 0x4801 and 0x4802). Each
 * output report it is handed is written, decoded, as one line to the desktop log (see desktop.h). */
/* Of the desktop header, only desktop_log is used here. */
#pragma GCC diagnostic ignored "-Wunused-function"
#include "desktop.h"

static int is_device(intptr_t handle)
{
    return handle == 0x4801 || handle == 0x4802;
}

void HidD_GetHidGuid(uint8_t *guid)
{
    static const uint8_t hid[16] = { 0xB2, 0x55, 0x1E, 0x4D, 0x6F, 0xF1, 0xCF, 0x11, 0x88, 0xCB, 0x00, 0x11, 0x11, 0x00, 0x00, 0x30 };
    memcpy(guid, hid, 16);
}

int HidD_SetNumInputBuffers(intptr_t handle, int count)
{
    return is_device(handle) && count >= 2 && count <= 512;
}

/* A report is the control header (0x40, the command, the length) and the report of that length:
 * its ID (1 keyboard, 2 mouse, 3 joystick, 4 digitizer), then its fields. */
int HidD_SetOutputReport(intptr_t handle, const uint8_t *buffer, int length)
{
    const uint8_t *r = buffer + 3;
    if (!is_device(handle) || length < 3 || buffer[0] != 0x40 || buffer[2] + 3 > length)
        return 0;
    if (buffer[2] == 0)
        desktop_log("hid command %d", buffer[1]);
    else if (r[0] == 1 && buffer[2] >= 8)
        desktop_log("hid keyboard flags 0x%02X keys %02X %02X %02X %02X %02X %02X", r[1], r[2], r[3], r[4], r[5], r[6], r[7]);
    else if (r[0] == 2 && buffer[2] >= 5)
        desktop_log("hid mouse buttons %d x %d y %d wheel %d", r[1], (int8_t)r[2], (int8_t)r[3], (int8_t)r[4]);
    else if (r[0] == 3 && buffer[2] >= 6)
        desktop_log("hid joystick x %d y %d throttle %d buttons 0x%04X", (int8_t)r[1], (int8_t)r[2], (int8_t)r[3], r[4] | r[5] << 8);
    else if (r[0] == 4 && buffer[2] >= 6)
        desktop_log("hid digitizer status %d x %d y %d", r[1], r[2] | r[3] << 8, r[4] | r[5] << 8);
    else
        desktop_log("hid report %d of %d bytes", r[0], buffer[2]);
    return 1;
}
