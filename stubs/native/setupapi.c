/* Stand-in for setupapi.dll: the device interfaces of the HID class are the two collections of the
 * one stand-in HID device (see hid.c); kernel32's CreateFile opens them by these paths. */
#include <stdint.h>
#include <string.h>

static const char *paths[] = {
    "\\\\?\\hid#vid_ff00&pid_ff00&col01#1&standin&0&0000#{4d1e55b2-f16f-11cf-88cb-001111000030}",
    "\\\\?\\hid#vid_ff00&pid_ff00&col02#1&standin&0&0001#{4d1e55b2-f16f-11cf-88cb-001111000030}",
};

typedef struct
{
    uint32_t size;
    uint8_t guid[16];
    uint32_t flags;
    uintptr_t reserved;
} interface_data_t;

intptr_t SetupDiGetClassDevsA(const uint8_t *guid, const char *enumerator, intptr_t parent, uint32_t flags)
{
    return 1;
}

/* The interface's index is kept in its Reserved field. */
int SetupDiEnumDeviceInterfaces(intptr_t set, void *info, const uint8_t *guid, uint32_t index, interface_data_t *data)
{
    if (index >= sizeof paths / sizeof paths[0])
        return 0;
    memcpy(data->guid, guid, 16);
    data->flags = 1;
    data->reserved = index;
    return 1;
}

/* The detail is the structure's size (4 bytes) followed by the device path. */
int SetupDiGetDeviceInterfaceDetailA(intptr_t set, const interface_data_t *data, char *detail, uint32_t size, uint32_t *required, void *info)
{
    const char *path = paths[data->reserved];
    uint32_t needed = 4 + (uint32_t)strlen(path) + 1;
    if (required)
        *required = needed;
    if (!detail || size < needed)
        return 0;
    strcpy(detail + 4, path);
    return 1;
}

int SetupDiDestroyDeviceInfoList(intptr_t set)
{
    return 1;
}
