/* Stand-in for user32.dll (see desktop.h): windows from the list, and a log line for each injected key,
 * window message, foreground switch, lock and log-off. */
#include "desktop.h"

static intptr_t foreground;
static int toggled[256];


/* The window of a handle, or NULL. */
static window_t *get_window(window_t *windows, intptr_t handle)
{
    int count = read_windows(windows);
    return handle >= 1 && handle <= count ? &windows[handle - 1] : NULL;
}

static intptr_t find_window(intptr_t after, const char *cls, const char *title)
{
    window_t windows[MAX_WINDOWS];
    int count = read_windows(windows);
    for (int i = (int)after; i < count; i++)
    {
        if ((!cls || !strcmp(cls, windows[i].cls)) && (!title || !strcmp(title, windows[i].title)))
            return i + 1;
    }
    return 0;
}

intptr_t FindWindowA(const char *cls, const char *title)
{
    return find_window(0, cls, title);
}

/* The list has no child windows: the search runs over all windows after the one given. */
intptr_t FindWindowExA(intptr_t parent, intptr_t after, const char *cls, const char *title)
{
    return find_window(after, cls, title);
}

static intptr_t trackbar_message(intptr_t handle, int message, intptr_t wparam, intptr_t lparam);

intptr_t SendMessageA(intptr_t handle, int message, intptr_t wparam, intptr_t lparam)
{
    window_t windows[MAX_WINDOWS], *window = get_window(windows, handle);
    if (!window)
        return 0;
    if (!strcmp(window->cls, "msctls_trackbar32"))
        return trackbar_message(handle, message, wparam, lparam);
    /* Winamp's IPC_ISPLAYING asks, and changes nothing: paused or stopped as the title says, as Winamp's does. */
    if (message == 1024 && lparam == 104)
        return strstr(window->title, "[Paused]") ? 3 : strstr(window->title, "[Stopped]") ? 0 : 1;
    desktop_log("message %s %d %ld %ld", window->cls, message, (long)wparam, (long)lparam);
    return 0;
}

int GetWindowTextA(intptr_t handle, char *text, int size)
{
    window_t windows[MAX_WINDOWS], *window = get_window(windows, handle);
    if (!window || size <= 0)
        return 0;
    snprintf(text, size, "%s", window->title);
    return (int)strlen(text);
}

int GetWindowTextLengthA(intptr_t handle)
{
    window_t windows[MAX_WINDOWS], *window = get_window(windows, handle);
    return window ? (int)strlen(window->title) : 0;
}

int IsWindowVisible(intptr_t handle)
{
    window_t windows[MAX_WINDOWS];
    return get_window(windows, handle) != NULL;
}

int EnumWindows(int (*callback)(intptr_t, intptr_t), intptr_t lparam)
{
    window_t windows[MAX_WINDOWS];
    int count = read_windows(windows);
    for (int i = 0; i < count; i++)
    {
        if (!callback(i + 1, lparam))
            break;
    }
    return 1;
}

/* A window's process ID is PROCESS_BASE plus its handle; kernel32's stand-in names that process. */
uint32_t GetWindowThreadProcessId(intptr_t handle, uint32_t *process)
{
    window_t windows[MAX_WINDOWS];
    if (!get_window(windows, handle))
        return 0;
    if (process)
        *process = PROCESS_BASE + (uint32_t)handle;
    return 20000 + (uint32_t)handle;
}

int SetForegroundWindow(intptr_t handle)
{
    window_t windows[MAX_WINDOWS], *window = get_window(windows, handle);
    if (!window)
        return 0;
    foreground = handle;
    desktop_log("foreground %s %s", window->cls, window->title);
    return 1;
}

intptr_t GetForegroundWindow(void)
{
    return foreground;
}

static const char *key_name(int key, char *buffer)
{
    static const struct { int key; const char *name; } names[] = {
        {0x08, "BACK"}, {0x09, "TAB"}, {0x0D, "RETURN"}, {0x10, "SHIFT"}, {0x11, "CONTROL"}, {0x12, "MENU"},
        {0x13, "PAUSE"}, {0x14, "CAPITAL"}, {0x1B, "ESCAPE"}, {0x20, "SPACE"}, {0x21, "PRIOR"}, {0x22, "NEXT"},
        {0x23, "END"}, {0x24, "HOME"}, {0x25, "LEFT"}, {0x26, "UP"}, {0x27, "RIGHT"}, {0x28, "DOWN"},
        {0x2D, "INSERT"}, {0x2E, "DELETE"}, {0x5B, "LWIN"}, {0x5C, "RWIN"}, {0x90, "NUMLOCK"}, {0x91, "SCROLL"},
        {0xA0, "LSHIFT"}, {0xA1, "RSHIFT"}, {0xA2, "LCONTROL"}, {0xA3, "RCONTROL"}, {0xA4, "LMENU"},
        {0xA5, "RMENU"}, {0xAD, "VOLUME_MUTE"}, {0xAE, "VOLUME_DOWN"}, {0xAF, "VOLUME_UP"},
        {0xB0, "MEDIA_NEXT_TRACK"}, {0xB1, "MEDIA_PREV_TRACK"}, {0xB2, "MEDIA_STOP"},
        {0xB3, "MEDIA_PLAY_PAUSE"}, {0xBB, "OEM_PLUS"}, {0xBD, "OEM_MINUS"}, {0xFA, "PLAY"},
    };
    for (size_t i = 0; i < sizeof names / sizeof names[0]; i++)
    {
        if (names[i].key == key)
            return names[i].name;
    }
    if ((key >= '0' && key <= '9') || (key >= 'A' && key <= 'Z'))
        sprintf(buffer, "%c", key);
    else if (key >= 0x70 && key <= 0x87)
        sprintf(buffer, "F%d", key - 0x6F);
    else if (key >= 0x60 && key <= 0x69)
        sprintf(buffer, "NUMPAD%d", key - 0x60);
    else
        sprintf(buffer, "0x%02X", key);
    return buffer;
}

#define KEYEVENTF_KEYUP 2

void keybd_event(uint8_t key, uint8_t scan, uint32_t flags, uintptr_t extra)
{
    char buffer[8];
    int up = (flags & KEYEVENTF_KEYUP) != 0;
    if (up)
        toggled[key] = !toggled[key];
    desktop_log("key VK_%s %s", key_name(key, buffer), up ? "up" : "down");
}

/* Toggle keys (caps lock...) keep their state between presses: the low bit tells it. */
int16_t GetKeyState(int key)
{
    return key >= 0 && key < 256 ? (int16_t)toggled[key] : 0;
}

int LockWorkStation(void)
{
    desktop_log("lock");
    return 1;
}

int ExitWindowsEx(uint32_t flags, uint32_t reason)
{
    desktop_log("exit-windows %u %u", flags, reason);
    return 1;
}

#define HWND_BROADCAST 0xFFFF

/* A posted message is logged like a sent one; HWND_BROADCAST posts it to every listed window. */
int PostMessageA(int handle, uint32_t message, int wparam, int lparam)
{
    window_t windows[MAX_WINDOWS];
    int count = read_windows(windows);
    for (int i = 0; i < count; i++)
    {
        if (handle == HWND_BROADCAST || handle == i + 1)
            desktop_log("post %s %u %d %d", windows[i].cls, message, wparam, lparam);
    }
    return handle == HWND_BROADCAST || (handle >= 1 && handle <= count);
}

#define TBM_GETPOS 0x0400
#define TBM_SETPOS 0x0405

/* A trackbar window keeps its position: TBM_SETPOS sets it (and is logged), TBM_GETPOS reads it. */
static intptr_t trackbar_message(intptr_t handle, int message, intptr_t wparam, intptr_t lparam)
{
    static intptr_t positions[MAX_WINDOWS + 1];
    if (message == TBM_SETPOS)
    {
        positions[handle] = lparam;
        desktop_log("message msctls_trackbar32 %d %ld %ld", message, (long)wparam, (long)lparam);
    }
    return message == TBM_GETPOS ? positions[handle] : 0;
}

/* The keyboard is a US one: its rows of keys as typed plain and with shift, and each row's first
 * scan code; the keys beside the letters and digits have these virtual keys. */
static const char *us_plain[] = { "1234567890-=", "qwertyuiop[]", "asdfghjkl;'`", "\\zxcvbnm,./", " " };
static const char *us_shifted[] = { "!@#$%^&*()_+", "QWERTYUIOP{}", "ASDFGHJKL:\"~", "|ZXCVBNM<>?", " " };
static const int us_scan[] = { 0x02, 0x10, 0x1E, 0x2B, 0x39 };
static const char oem_chars[] = "-=[]\\;'`,./";
static const uint8_t oem_keys[] = { 0xBD, 0xBB, 0xDB, 0xDD, 0xDC, 0xBA, 0xDE, 0xC0, 0xBC, 0xBE, 0xBF };

static int us_key(char plain)
{
    const char *oem = strchr(oem_chars, plain);
    return plain >= 'a' && plain <= 'z' ? plain - 'a' + 'A' : oem ? oem_keys[oem - oem_chars] : plain;
}

/* The virtual key of a character, with shift (0x100) when it needs it; -1 when no key types it. */
int16_t VkKeyScanExW(uint16_t ch, intptr_t layout)
{
    for (int row = 0; ch > 0 && ch < 128 && row < 5; row++)
    {
        const char *plain = strchr(us_plain[row], ch), *shifted = strchr(us_shifted[row], ch);
        if (plain)
            return (int16_t)us_key(*plain);
        if (shifted)
            return (int16_t)(0x100 | us_key(us_plain[row][shifted - us_shifted[row]]));
    }
    return -1;
}

/* Only MAPVK_VK_TO_VSC (0): the scan code of a virtual key, 0 when the keyboard has none. */
uint32_t MapVirtualKeyExW(uint32_t code, uint32_t type, intptr_t layout)
{
    for (int row = 0; type == 0 && row < 5; row++)
    {
        for (const char *key = us_plain[row]; *key; key++)
        {
            if (us_key(*key) == (int)code)
                return (uint32_t)(us_scan[row] + (key - us_plain[row]));
        }
    }
    return 0;
}

/* Nothing moves the cursor on this desktop: it stays at the origin. */
int GetCursorPos(int32_t *point)
{
    point[0] = 0;
    point[1] = 0;
    return 1;
}

typedef struct
{
    uint32_t type;
    struct
    {
        uint16_t vk, scan;
        uint32_t flags, time;
        uintptr_t extra;
        uint32_t padding[2];
    } ki;
} input_t;

#define KEYEVENTF_UNICODE 4

/* Keyboard inputs only: a key as keybd_event takes it, or a character (KEYEVENTF_UNICODE). */
uint32_t SendInput(uint32_t count, const input_t *inputs, int size)
{
    uint32_t sent = 0;
    if (size != (int)sizeof(input_t))
        return 0;
    for (; sent < count && inputs[sent].type == 1; sent++)
    {
        const input_t *input = &inputs[sent];
        unsigned c = input->ki.scan;
        char text[4] = { 0 };
        if (!(input->ki.flags & KEYEVENTF_UNICODE))
        {
            keybd_event((uint8_t)input->ki.vk, (uint8_t)input->ki.scan, input->ki.flags, input->ki.extra);
            continue;
        }
        if (c < 0x80)
            text[0] = (char)c;
        else if (c < 0x800)
            text[0] = (char)(0xC0 | c >> 6), text[1] = (char)(0x80 | (c & 0x3F));
        else
            text[0] = (char)(0xE0 | c >> 12), text[1] = (char)(0x80 | (c >> 6 & 0x3F)), text[2] = (char)(0x80 | (c & 0x3F));
        desktop_log("char %s %s", text, input->ki.flags & KEYEVENTF_KEYUP ? "up" : "down");
    }
    return sent;
}

/* The list gives no sizes: every window's client area is 1000 by 600. */
int GetClientRect(intptr_t handle, int32_t *rect)
{
    window_t windows[MAX_WINDOWS];
    if (!get_window(windows, handle))
        return 0;
    rect[0] = rect[1] = 0;
    rect[2] = 1000;
    rect[3] = 600;
    return 1;
}
