/* Stand-in for TelldusCore, the TellStick device library: the devices are listed, one a line as
 * "id<TAB>name<TAB>model<TAB>methods<TAB>state", in the file named by RS_TELLSTICK_DEVICES (an example:
 * stubs/tellstick.txt); methods is the sum of the method flags (turn on 1, turn off 2, dim 16), state
 * is "off", "on" or a dim level. Each command changes the device's state in that file and is written
 * as one line to the file named by RS_TELLSTICK_LOG (stderr when unset); it returns TELLSTICK_SUCCESS
 * (0), or -3 for no such device and -4 for a method the device lacks. The names and models it returns
 * are its own memory, which only tdReleaseString may free. */
#include "desktop.h"

#define MAX_DEVICES 64

typedef struct
{
    int id;
    char name[128];
    char model[128];
    int methods;
    char state[16];
} device_t;

/* Reads the device list again on every call, so the file always holds the current states. */
static int read_devices(device_t *devices)
{
    const char *path = getenv("RS_TELLSTICK_DEVICES");
    FILE *file = path ? fopen(path, "r") : NULL;
    char line[400];
    int count = 0;
    if (!file)
        return 0;
    while (count < MAX_DEVICES && fgets(line, sizeof line, file))
    {
        char *id = strtok(line, "\t\r\n"), *name = strtok(NULL, "\t\r\n"), *model = strtok(NULL, "\t\r\n");
        char *methods = strtok(NULL, "\t\r\n"), *state = strtok(NULL, "\t\r\n");
        if (!id || !name)
            continue;
        devices[count].id = atoi(id);
        snprintf(devices[count].name, sizeof devices[count].name, "%s", name);
        snprintf(devices[count].model, sizeof devices[count].model, "%s", model ? model : "");
        devices[count].methods = methods ? atoi(methods) : 3;
        snprintf(devices[count].state, sizeof devices[count].state, "%s", state ? state : "off");
        count++;
    }
    fclose(file);
    return count;
}

static device_t *find_device(device_t *devices, int count, int id)
{
    int i;
    for (i = 0; i < count; i++)
        if (devices[i].id == id)
            return &devices[i];
    return NULL;
}

static void log_line(const char *format, ...)
{
    va_list args;
    va_start(args, format);
    log_to("RS_TELLSTICK_LOG", format, args);
    va_end(args);
}

/* Sends one command: the device must have the method; its new state is written back to the list. */
static int command(int id, int method, int level)
{
    static const char *names[] = { "", "on", "off", "", "", "", "", "", "", "", "", "", "", "", "", "", "dim" };
    device_t devices[MAX_DEVICES];
    int count = read_devices(devices), i;
    device_t *device = find_device(devices, count, id);
    const char *path = getenv("RS_TELLSTICK_DEVICES");
    FILE *file;
    if (!device || !(device->methods & method))
    {
        log_line("%s %d: no such device or method", names[method], id);
        return device ? -4 : -3;
    }
    if (method == 16)
        snprintf(device->state, sizeof device->state, "%d", level);
    else
        snprintf(device->state, sizeof device->state, "%s", names[method]);
    file = fopen(path, "w");
    for (i = 0; file && i < count; i++)
        fprintf(file, "%d\t%s\t%s\t%d\t%s\n", devices[i].id, devices[i].name, devices[i].model, devices[i].methods, devices[i].state);
    if (file)
        fclose(file);
    log_line("%s %d %s %s", names[method], id, device->name, device->state);
    return 0;
}

int tdTurnOn(int id)
{
    return command(id, 1, 0);
}

int tdTurnOff(int id)
{
    return command(id, 2, 0);
}

int tdDim(int id, int level)
{
    return command(id, 16, level);
}

int tdGetNumberOfDevices(void)
{
    device_t devices[MAX_DEVICES];
    return read_devices(devices);
}

int tdGetDeviceId(int index)
{
    device_t devices[MAX_DEVICES];
    int count = read_devices(devices);
    return index >= 0 && index < count ? devices[index].id : -1;
}

/* A returned text lies behind a header of the library's block, so free() on it fails. */
static char *text(const char *value)
{
    char *block = calloc(1, 16 + strlen(value) + 1);
    return strcpy(block + 16, value);
}

void tdReleaseString(char *string)
{
    if (string)
        free(string - 16);
}

char *tdGetName(int id)
{
    device_t devices[MAX_DEVICES];
    device_t *device = find_device(devices, read_devices(devices), id);
    return text(device ? device->name : "");
}

char *tdGetModel(int id)
{
    device_t devices[MAX_DEVICES];
    device_t *device = find_device(devices, read_devices(devices), id);
    return text(device ? device->model : "");
}

int tdMethods(int id, int supported)
{
    device_t devices[MAX_DEVICES];
    device_t *device = find_device(devices, read_devices(devices), id);
    return device ? device->methods & supported : 0;
}

/* Every listed device is a single device (1), not a group. */
int tdGetDeviceType(int id)
{
    device_t devices[MAX_DEVICES];
    return find_device(devices, read_devices(devices), id) ? 1 : 0;
}
